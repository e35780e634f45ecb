/*
 * Interfaces for objects that are initialized from a BaseDef and a repository, and for objects
 * with an index.
 */
namespace Base.Defs
{
    public interface Defineable
    {
        BaseDef BaseDef { get; set; }

        void Init(BaseDef def, DefRepository repo);
    }

    public interface Indexer
    {
        int Index { get; set; }
    }
}
