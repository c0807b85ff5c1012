// Stand-in for XJYDevDataLib.Store.IStoreEngine (unpublished), written from its one implementer, XQScriptStore.StoreSqlite:
// a persistent store that is configured, initialized, and reports each change through StoreChanged.
namespace XJYDevDataLib.Store
{
    public interface IStoreEngine
    {
        event StoreEventHandler StoreChanged;

        bool LoadConfig(StoreConfig config = null);

        bool Initialize();
    }
}
