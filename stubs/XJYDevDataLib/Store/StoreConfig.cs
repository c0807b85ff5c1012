// Stand-in for XJYDevDataLib.Store.StoreConfig and StoreCommandDefine (unpublished), written from their caller XQScriptStore.StoreSqlite.
namespace XJYDevDataLib.Store
{
    public class StoreConfig
    {
        public string BaseSSTDataFileDirectory { get; set; }
    }

    public static class StoreCommandDefine
    {
        public const string CMD__INSERT_FOLDER = "InsertFolderDoc";
        public const string CMD__UPDATE_FOLDER = "UpdateFolderDoc";
        public const string CMD__REMOVE_FOLDER = "RemoveFolderDoc";
        public const string CMD__INSERT_VERSION = "InsertVersionDoc";
        public const string CMD__UPDATE_VERSION = "UpdateVersionDoc";
    }
}
