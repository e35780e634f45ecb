// Stand-in of I2 Localization's Localize component: it translates its term and writes the result
// into the text component of its game object, again whenever the language changes or mTerm is set
// directly (as the game's modules do).
using UnityEngine;
using UnityEngine.Events;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		/// <summary>
		/// The translation being applied; LocalizeEvent's listeners may change it before it is
		/// written.
		/// </summary>
		public static string MainTranslation;

		public string mTerm;

		public UnityEvent LocalizeEvent = new UnityEvent();

		private string _localizedTerm;

		public string Term
		{
			get => mTerm;
			set => SetTerm(value);
		}

		public void SetTerm(string term)
		{
			mTerm = term;
			OnLocalize(true);
		}

		private void OnEnable()
		{
			LocalizationManager.OnLocalizeEvent += OnLanguageChanged;
			OnLocalize();
		}

		private void OnDisable()
		{
			LocalizationManager.OnLocalizeEvent -= OnLanguageChanged;
		}

		private void OnLanguageChanged()
		{
			OnLocalize();
		}

		private void LateUpdate()
		{
			if (mTerm != _localizedTerm)
				OnLocalize();
		}

		/// <summary>
		/// A term with no translation leaves the text as it is.
		/// </summary>
		public void OnLocalize(bool force = false)
		{
			if (!force && !isActiveAndEnabled)
				return;
			if (string.IsNullOrEmpty(mTerm))
				return;
			_localizedTerm = mTerm;
			MainTranslation = LocalizationManager.GetTranslation(mTerm, true, 0, true, true, gameObject);
			LocalizeEvent.Invoke();
			if (MainTranslation == null)
				return;
			var text = GetComponent<UnityEngine.UI.Text>();
			if (text != null)
				text.text = MainTranslation;
		}
	}
}
