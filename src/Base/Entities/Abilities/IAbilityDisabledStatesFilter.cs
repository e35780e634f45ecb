namespace Base.Entities.Abilities
{
    /// <summary>
    /// Chooses which reasons for an ability being disabled are ignored when its state is asked.
    /// </summary>
    public interface IAbilityDisabledStatesFilter
    {
    }
}
