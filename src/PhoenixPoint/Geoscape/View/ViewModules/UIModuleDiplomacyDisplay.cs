using System;
using System.Collections.Generic;
using Base.UI;
using static PhoenixPoint.Common.Core.PartyDiplomacy;
using PhoenixPoint.Geoscape.View.ViewControllers;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
	public class UIModuleDiplomacyDisplay : UIModuleBehavior
	{
		/// <summary>
		/// Rebuilds the pip rows of every relation row; it runs again whenever a watched relation
		/// changes.
		/// </summary>
		public void SetDiplomacyDisplay(GeoscapeViewContext context)
		{
			if (this.ViewerRelations.Count == 0)
			{
				throw new Exception("GeoscapeUI: Diplomacy Display => ViewerRelations are not set up.");
			}
			this._context = context;
			// Old pips are destroyed and row handlers removed before Init attaches new ones, so
			// repeated calls don't stack pips or subscriptions.
			this.ClearDiplomacyDisplay();
			foreach (MainDiplomacyRelationDisplayRowElement mainDiplomacyRelationDisplayRowElement in this.ViewerRelations)
			{
				mainDiplomacyRelationDisplayRowElement.Init(context, new Relation.DiplomacyChangedHandler(this.OnFactionDiplomacyChanged));
				// A missing relation counts as 0, which leaves both rows empty.
				int num = (mainDiplomacyRelationDisplayRowElement.DiplomacyRelation != null) ? mainDiplomacyRelationDisplayRowElement.DiplomacyRelation.Diplomacy : 0;
				if (num < 0)
				{
					this.FillDiplomacyRow(0, mainDiplomacyRelationDisplayRowElement.PositiveRow, true);
					// Pip count is |diplomacy| / 10 + 1 with integer division: -5 gives 1 pip, -25
					// gives 3, -100 gives 11, then capped to 10.
					this.FillDiplomacyRow((-1 * num + 10) / 10, mainDiplomacyRelationDisplayRowElement.NegativeRow, false);
				}
				else if (num > 0)
				{
					this.FillDiplomacyRow((num + 10) / 10, mainDiplomacyRelationDisplayRowElement.PositiveRow, true);
					this.FillDiplomacyRow(0, mainDiplomacyRelationDisplayRowElement.NegativeRow, false);
				}
				else
				{
					this.FillDiplomacyRow(0, mainDiplomacyRelationDisplayRowElement.PositiveRow, true);
					this.FillDiplomacyRow(0, mainDiplomacyRelationDisplayRowElement.NegativeRow, false);
				}
			}
		}

		public void ClearDiplomacyDisplay()
		{
			foreach (MainDiplomacyRelationDisplayRowElement mainDiplomacyRelationDisplayRowElement in this.ViewerRelations)
			{
				this.ClearDiplomacyRow(mainDiplomacyRelationDisplayRowElement.PositiveRow);
				this.ClearDiplomacyRow(mainDiplomacyRelationDisplayRowElement.NegativeRow);
				mainDiplomacyRelationDisplayRowElement.Uninit();
			}
		}

		private void ClearDiplomacyRow(GameObject diplomacyRow)
		{
			foreach (object obj in diplomacyRow.transform)
			{
				// Destroy is deferred to the end of the frame, so children are not removed from
				// the transform while it is being iterated.
				UnityEngine.Object.Destroy(((Transform)obj).gameObject);
			}
		}

		private void FillDiplomacyRow(int diplomacyState, GameObject diplomacyRow, bool usePrimaryColor)
		{
			// No more than 10 pips per row whatever the value; zero or negative counts add none.
			diplomacyState = Math.Min(diplomacyState, 10);
			for (int i = 0; i < diplomacyState; i++)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.DiplomacyDisplayPipPrefab, diplomacyRow.transform);
				if (!usePrimaryColor)
				{
					gameObject.GetComponent<UIColorController>().UseSecondaryColor = true;
					gameObject.GetComponent<UIColorController>().UpdateColor();
				}
			}
		}

		private void OnFactionDiplomacyChanged(Relation relation, int prevValue, int newValue)
		{
			this.SetDiplomacyDisplay(this._context);
		}

		[Header("Linkable objects")]
		[LinkableUIAsset]
		public List<MainDiplomacyRelationDisplayRowElement> ViewerRelations;

		[LinkableUIAsset]
		public GameObject DiplomacyDisplayPipPrefab;

		private GeoscapeViewContext _context;
	}
}
