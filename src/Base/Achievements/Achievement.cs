namespace Base.Achievements {
	public abstract class Achievement {
		public string Id { get; }

		/// <summary>Progress in custom format</summary>
		public object Progress { get; set; }


		/// <summary>If this achievement applies to whole game</summary>
		public bool GameWide { get; set; }

		/// <summary>If this achievement is completed</summary>
		public abstract bool Completed { get; }
		/// <summary>Calculates achievement completion.</summary>
		public abstract int NormalizedProgress { get; set; } // Percentages
		internal int _OldNormalizedProgress;


		public void Complete() {
			// Goes through the abstract setter, so each subclass decides how 100 percent maps back
			// onto its own Progress.
			NormalizedProgress = 100;
		}


		public Achievement(string id) {
			Id = id;
		}



		public virtual string GetDetailedProgressText() {
			// Throws NullReferenceException while Progress is null.
			return Progress.ToString();
		}

		public virtual object GetProgressToStore() {
			return Progress;
		}
	}
}
