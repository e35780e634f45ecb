namespace Base.Levels.SceneObjectIds
{
    /// <summary>
    /// Marks a component whose game object is given a SceneObjectId, so saves can refer to it.
    /// </summary>
    public interface ISceneObjectIdTarget
    {
    }
}
