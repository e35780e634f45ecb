namespace PhoenixPoint.Tactical.View.ViewStates
{
    /// <summary>View state of UI with blank ui.</summary>
    public class UIStateBlank : TacticalViewState
    {
        protected override void EnterState()
        {
            // The interface shows the waiting layer and takes no input, so the player cannot act
            // during scripted scenes.
            Context.View.MainUILayer.SetActiveState("Waiting");
            Context.View.SetInputState("None");
        }
    }
}
