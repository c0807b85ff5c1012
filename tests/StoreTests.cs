/*
 * xUnit tests drive the script store through GlobalConfig.GetConfig, which on login creates a
 * user's folder and SQLite database. They then exercise its script, folder and version helpers,
 * the StoreSqlite engine, the raw SQLiteDBHelper and SQLiteHelper calls, and the JDEncryptUtil
 * native wrapper. Each store test first calls NewUser with a user name of its own, so it starts
 * from an empty folder and shares no database with another test. Script builds the documents that
 * are inserted, all filed in folder B under /A. Native results are passed to a Take overload,
 * which copies them into managed memory and then frees the native buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using BrideVo.Common;
using BrideVo.Script;
using BrideVo.Util;
using JDEncryptUtilWrap;
using SQLDBLib;
using SQLDBLib.DB;
using SQLDBLib.Script;
using XJYDevDataLib.Store;
using XQScriptStore;
using Xunit;

namespace Program.Tests
{
    public class StoreTests
    {
        /// <summary>
        /// Config names the store configuration given to every GetConfig call; App is the
        /// application ID used both in the user's folder path and in the database file name.
        /// </summary>
        const string Config = "StoreSqlite.config";
        const string App = "APP1";

        // Removes the user's folder so that the next login is a new user's; returns the path of the user's database
        static string NewUser(string sUser)
        {
            // The recursive delete also removes Preset.xml along with the database. For "STORE2"
            // the method returns StartingDirectory/XS/Data/APP1/STORE2/APP1_STORE2_Script.sqlite.
            var sDir = Path.Combine(GlobalConfig.StartingDirectory, "XS", "Data", App, sUser);
            if (Directory.Exists(sDir))
                Directory.Delete(sDir, true);
            return Path.Combine(sDir, App + "_" + sUser + "_Script.sqlite");
        }

        static ScriptDoc Script(string sID, ScriptType type, string sName)
        {
            // XS ends with the document's ID after a marker word, which lets the encryption test
            // search the raw file for that word; StatusMask "0" is compared again after reading
            // back.
            return new ScriptDoc
            {
                ID = sID, Name = sName, Scripttype = (int)type, StatusMask = "0", XS = "Value1 = Close; // secret " + sID,
                Folder = new FolderDoc { Name = "B", ScriptType = type, ParentPath = "/A" }
            };
        }

        [Fact]
        public void LoginOfANewUserCreatesItsFolderAndDatabase()
        {
            var sDb = NewUser("STORE1");
            using (var config = GlobalConfig.GetConfig(App, "STORE1", Config))
            {
                Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(sDb), "Preset.xml")));
                // Version 6 is what a freshly created database reports, read once through the
                // helper and once straight from the Version table, where SQLite returns it as a
                // long.
                Assert.Equal(6, config.VersionDocHelper.FindVersionDoc(App, "STORE1", "").Version);
                Assert.Equal(6L, SQLiteDBHelper.ExecuteScalar(sDb, "SELECT Version FROM Version"));
                // The sorted group_concat gives the full list of eight tables that a new database
                // is expected to hold.
                Assert.Equal("Filter,Folder,Function,Indicator,Rank,Sensor,ValueFunction,Version",
                    SQLiteDBHelper.ExecuteScalar(sDb, "SELECT group_concat(name) FROM (SELECT name FROM sqlite_master WHERE type='table' ORDER BY name)"));
            }
        }

        [Fact]
        public void ScriptsAreStoredEncryptedFoundUpdatedAndRemoved()
        {
            var sDb = NewUser("STORE2");
            using (var config = GlobalConfig.GetConfig(App, "STORE2", Config))
            {
                var store = config.ScriptDocHelper;
                var fnc = Script("F1", ScriptType.Function, "MyAvg");
                // InsertScript is expected to return the number of documents written, here one
                // function and one indicator.
                Assert.Equal(2, store.InsertScript(App, "STORE2", "", new ScriptDocCollection(fnc, Script("I1", ScriptType.Indicator, "MyInd"))));

                // The lookup passes "myavg" while the stored name is "MyAvg", so the name search
                // is expected to ignore case.
                var found = store.FindScriptDocByName(App, "STORE2", "", "myavg", (int)ScriptType.Function);
                // UserID is never set by Script, yet it is expected to come back as the login
                // user.
                Assert.Equal(new object[] { "F1", fnc.XS, "B", "/A", "0", "STORE2" },
                    new object[] { found.ID, found.XS, found.Folder.Name, found.Folder.ParentPath, found.StatusMask, found.UserID });
                // The raw file is read as ASCII: the script name must appear in it, but the marker
                // word from XS must not, so script text is expected not to be stored as plain
                // text.
                var sFile = File.ReadAllText(sDb, Encoding.ASCII);
                Assert.Contains("MyAvg", sFile);
                Assert.DoesNotContain("secret", sFile);
                Assert.Equal("MyInd", store.FindScriptDocByGUID(App, "STORE2", "", "I1", (int)ScriptType.Indicator).Name);
                Assert.Equal("MyAvg", store.FindAllScriptDoc(App, "STORE2", "", (int)ScriptType.Function).Single().Name);

                found.XS = "Value1 = Open;";
                Assert.Equal(1, store.UpdateScript(App, "STORE2", "", found));
                Assert.Equal(found.XS, store.FindScriptDocByGUID(App, "STORE2", "", "F1", (int)ScriptType.Function).XS);
                Assert.Equal(1, store.RemoveScriptByGUID(App, "STORE2", "", "F1", (int)ScriptType.Function));
                Assert.Null(store.FindScriptDocByGUID(App, "STORE2", "", "F1", (int)ScriptType.Function));
                // TruncateTable empties only the table for the given type; the function row was
                // already removed above.
                store.TruncateTable(App, "STORE2", "", ScriptType.Indicator);
                Assert.Empty(store.FindAllScriptDoc(App, "STORE2", "", (int)ScriptType.Indicator));
                // A type number outside the supported set is rejected with this exact message.
                Assert.Equal("Not support script type.", Assert.Throws<Exception>(() => store.FindAllScriptDoc(App, "STORE2", "", 9)).Message);
            }
        }

        [Fact]
        public void AFailedBatchInsertStoresNothingAndRemoveAllLeavesEmptyTables()
        {
            NewUser("STORE3");
            using (var config = GlobalConfig.GetConfig(App, "STORE3", Config))
            {
                var store = config.ScriptDocHelper;
                // The second document has type None, which makes the whole batch throw.
                var batch = new ScriptDocCollection(Script("F1", ScriptType.Function, "Good"), Script("X1", ScriptType.None, "Bad"));
                Assert.Throws<Exception>(() => store.InsertScript(App, "STORE3", "", batch));
                // The valid first document must not remain after the failure, so a collection
                // insert is expected to be all or nothing.
                Assert.Empty(store.FindAllScriptDoc(App, "STORE3", "", (int)ScriptType.Function));

                // Inserted alone, the same valid document succeeds.
                store.InsertScript(App, "STORE3", "", batch[0]);
                store.RemoveAllScript(App, "STORE3", "");
                Assert.Empty(store.FindAllScriptDoc(App, "STORE3", "", (int)ScriptType.Function));
                // RemoveAllScript clears script rows but leaves the Version row at 6.
                Assert.Equal(6, config.VersionDocHelper.FindVersionDoc(App, "STORE3", "").Version);
            }
        }

        [Fact]
        public void FoldersAreFoundUpdatedAndRemovedUnderTheirParentPath()
        {
            NewUser("STORE4");
            using (var config = GlobalConfig.GetConfig(App, "STORE4", Config))
            {
                var folders = config.FolderDocHelper;
                var folder = new FolderDoc { Name = "B", ScriptType = ScriptType.Indicator, ParentPath = "/A" };
                folders.InsertFolder(App, "STORE4", "", folder);
                // The copy differs only in ParentPath, so the same name and type under /A and /C
                // are stored as two separate folders.
                folders.InsertFolder(App, "STORE4", "", new FolderDoc(folder) { ParentPath = "/C" });

                // FullPath joins ParentPath and Name: "/A" and "B" give "/A/B".
                Assert.Equal("/A/B", folders.FindFolderDoc(App, "STORE4", "", "B", ScriptType.Indicator, "/A").FullPath);
                // UpdateFolder takes the new document first and the old one second, renaming B to
                // D under /A and leaving the /C copy untouched.
                Assert.Equal(1, folders.UpdateFolder(App, "STORE4", "", new FolderDoc(folder) { Name = "D" }, folder));
                var moved = folders.FindFolderDoc(App, "STORE4", "", "D", ScriptType.Indicator, "/A");
                Assert.Equal(1, folders.RemoveFolder(App, "STORE4", "", moved));
                // After the rename and removal, only the folder under /C is left.
                Assert.Equal(new[] { "/C/B" }, folders.FindAllFolderDoc(App, "STORE4", "").Select(f => f.FullPath));
            }
        }

        [Theory]
        [InlineData(5)]
        [InlineData(3)]
        public void AnOlderDatabaseIsUpgradedOnOpenAndKeepsItsScripts(int nVersion)
        {
            var sUser = "STORE5V" + nVersion;
            var sDb = NewUser(sUser);
            using (var config = GlobalConfig.GetConfig(App, sUser, Config))
            {
                var script = Script("F1", ScriptType.Function, "MyAvg");
                config.ScriptDocHelper.InsertScript(App, sUser, "", script);
                config.FolderDocHelper.InsertFolder(App, sUser, "", script.Folder);
                // back to that version's schema: no Folder.ParentPath before 6, no DueDate before 5
                SQLiteDBHelper.ExecuteNonQuery(sDb, "ALTER TABLE Folder DROP COLUMN ParentPath");
                // For version 3 the DueDate column is also dropped from four script tables; for
                // version 5 only ParentPath is dropped.
                foreach (var sTable in nVersion < 5 ? new[] { "Function", "Indicator", "Sensor", "Filter" } : new string[0])
                    SQLiteDBHelper.ExecuteNonQuery(sDb, "ALTER TABLE " + sTable + " DROP COLUMN DueDate");
                // Writing the older number into Version makes the next access run the upgrade to
                // 6.
                config.VersionDocHelper.UpdateVersion(App, sUser, "", new VersionDoc { Version = nVersion });

                Assert.Equal(script.XS, config.ScriptDocHelper.FindScriptDocByGUID(App, sUser, "", "F1", (int)ScriptType.Function).XS);
                Assert.Equal(6, config.VersionDocHelper.FindVersionDoc(App, sUser, "").Version);
                // The recreated ParentPath column is expected to hold "/" rather than the original
                // "/A".
                Assert.Equal("/", config.FolderDocHelper.FindAllFolderDoc(App, sUser, "").Single().ParentPath);
            }
        }

        [Fact]
        public void ADatabaseOfAnUnknownVersionIsNotOpened()
        {
            NewUser("STORE6");
            using (var config = GlobalConfig.GetConfig(App, "STORE6", Config))
            {
                // A version above 6 has no upgrade path, so the next store access throws instead
                // of opening the database.
                config.VersionDocHelper.UpdateVersion(App, "STORE6", "", new VersionDoc { Version = 9 });
                Assert.Equal("Fail in version transfer.",
                    Assert.Throws<Exception>(() => config.ScriptDocHelper.FindAllScriptDoc(App, "STORE6", "", (int)ScriptType.Function)).Message);
            }
        }

        [Fact]
        public void APresetLoginOpensThePresetDatabase()
        {
            // A preset login passes an empty app and user; its database lives under
            // System/XSSystem/Bin/SYS1 and has no app prefix in its name.
            var sDir = Path.Combine(GlobalConfig.StartingDirectory, "System", "XSSystem", "Bin", "SYS1");
            Directory.CreateDirectory(sDir);
            File.WriteAllText(Path.Combine(sDir, "Preset.xml"), "<XSPreset />");
            // Deleting the database beforehand makes GetConfig create it. File.Delete does not
            // throw when the file is absent, and the directory was created above.
            File.Delete(Path.Combine(sDir, "SYS1_Script.sqlite"));
            using (var config = GlobalConfig.GetConfig("", "SYS1", Config))
            {
                Assert.True(File.Exists(Path.Combine(sDir, "SYS1_Script.sqlite")));
                // For preset access the ID goes in the third argument, with app and user left
                // empty.
                config.ScriptDocHelper.InsertScript("", "", "SYS1", Script("S1", ScriptType.Sensor, "MySensor"));
                Assert.Equal("MySensor", config.ScriptDocHelper.FindAllScriptDoc("", "", "SYS1", (int)ScriptType.Sensor).Single().Name);
            }
        }

        [Fact]
        public void TheStoreEngineRaisesStoreChangedForEachChange()
        {
            NewUser("STORE7");
            var sBase = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var engine = new StoreSqlite(sBase);
            var commands = new List<object>();
            engine.StoreChanged += (sender, e) => commands.Add(e.Command);
            // Initialize fails until LoadConfig has supplied a base directory, so the calls must
            // come in this order.
            Assert.False(engine.Initialize());
            Assert.True(engine.LoadConfig(new StoreConfig { BaseSSTDataFileDirectory = sBase }));
            Assert.True(engine.Initialize());
            // The engine keeps a single database file, named by SQLDBDefine.FILE_NAME, in the
            // configured base directory.
            Assert.True(File.Exists(Path.Combine(sBase, SQLDBDefine.FILE_NAME)));

            var script = Script("F7", ScriptType.Function, "MyFunc");
            engine.InsertScriptDoc(App, "STORE7", "", script, "");
            Assert.Equal("MyFunc", engine.FindScriptDocByGUID(App, "STORE7", "", "F7", (int)ScriptType.Function).Name);
            // The engine's FindAllScriptDoc also filters by folder path: F7 is filed under /A/B,
            // so /C/B returns nothing.
            Assert.Equal("MyFunc", engine.FindAllScriptDoc(App, "STORE7", "", "/A/B", (int)ScriptType.Function).Single().Name);
            Assert.Empty(engine.FindAllScriptDoc(App, "STORE7", "", "/C/B", (int)ScriptType.Function));
            engine.RemoveScriptDocByGUID(App, "STORE7", "", "F7", (int)ScriptType.Function);
            engine.InsertFolderDoc(App, "STORE7", "", script.Folder);
            Assert.NotNull(engine.FindFolderDoc(App, "STORE7", "", "B", ScriptType.Function, "/A"));
            engine.RemoveFolderDoc(App, "STORE7", "", script.Folder);

            // Only the four changes raise StoreChanged and the lookups raise none; script events
            // carry method names as their command, folder events carry StoreCommandDefine
            // constants.
            Assert.Equal(new object[] { "InsertScriptDoc", "RemoveScriptDocByGUID", StoreCommandDefine.CMD__INSERT_FOLDER, StoreCommandDefine.CMD__REMOVE_FOLDER }, commands);
            Assert.Empty(engine.FindAllFolderDoc(App, "STORE7", ""));
        }

        [Fact]
        public void SqlScriptsRunThroughSQLiteDBHelper()
        {
            var sDb = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sqlite");
            // The comment line and the blank line produce no statements, leaving three.
            var statements = ScriptParser.Parse("-- numbers\nCREATE TABLE T (n INTEGER);\n\nINSERT INTO T VALUES (1);\nINSERT INTO T VALUES (?);\n");

            Assert.Equal(3, statements.Length);
            SQLiteDBHelper.ExecuteNonQuery(sDb, statements[0]);
            SQLiteDBHelper.ExecuteNonQuery(sDb, statements[1]);
            // The argument 2 is bound to the ? placeholder, and one affected row is returned.
            Assert.Equal(1, SQLiteDBHelper.ExecuteNonQuery(sDb, statements[2], 2));
            // 1 + 2 gives 3, returned as a long.
            Assert.Equal(3L, SQLiteDBHelper.ExecuteScalar(sDb, "SELECT sum(n) FROM T"));
            Assert.Equal(2, SQLiteDBHelper.ExecuteDataSet(sDb, "SELECT n FROM T").Tables[0].Rows.Count);
            using (var reader = SQLiteDBHelper.ExecuteReader(sDb, "SELECT n FROM T WHERE n > ?", 1))
            {
                Assert.True(reader.Read());
                Assert.Equal(2L, reader.GetInt64(0));
            }
            // On failure the exception carries the database path, the command text and the
            // parameter, the last as the string "1".
            var ex = Assert.Throws<SQLiteDBException>(() => SQLiteDBHelper.ExecuteNonQuery(sDb, "INSERT INTO Nowhere VALUES (?)", 1));
            Assert.Equal(new object[] { sDb, "INSERT INTO Nowhere VALUES (?)", "1" }, new object[] { ex.DBName, ex.Command, ex.Param });
        }

        /// <summary>
        /// FlagRow supplies a bool property to check that a boolean column is mapped back onto the
        /// object.
        /// </summary>
        public class FlagRow
        {
            public string ID { get; set; }
            public bool IsOn { get; set; }
        }

        [Fact]
        public void SQLiteHelperReadsABoolColumnBackIntoItsProperty()
        {
            using (var db = new System.Data.SQLite.SQLiteConnection(SQLiteDBHelper.GetDSN(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sqlite"))))
            {
                db.Open();
                // The table layout comes from FlagRow's properties, with "ID" given as the key
                // column, which FindOne later searches by.
                XQScriptStore.SQLiteHelper.CreateTable<FlagRow>(db, "Flag", "ID");
                XQScriptStore.SQLiteHelper.Insert(db, "Flag", new FlagRow { ID = "A", IsOn = true });

                Assert.True(XQScriptStore.SQLiteHelper.FindOne<FlagRow>(db, "Flag", "ID", "A").IsOn);
            }
        }

        // Reads a result of the native library, then frees it
        static byte[] Take(IntPtr pResult, int nLength)
        {
            // Exactly nLength bytes are copied before the native buffer is freed; the pointer must
            // not be used after Take returns.
            var bytes = new byte[nLength];
            Marshal.Copy(pResult, bytes, 0, nLength);
            JDEncryptUtil.FreeBuffer(pResult);
            return bytes;
        }

        static string Take(IntPtr pResult)
        {
            // The native text is read as a null-terminated ANSI string, then its buffer is freed.
            var sText = Marshal.PtrToStringAnsi(pResult);
            JDEncryptUtil.FreeBuffer(pResult);
            return sText;
        }

        [Fact]
        public void JDEncryptUtilRoundTripsThroughTheNativeLibrary()
        {
            // Each native call fills a pointer passed by ref, and each successful result goes
            // through exactly one Take so its buffer is freed once.
            IntPtr pEnc = IntPtr.Zero, pDec = IntPtr.Zero;
            Assert.True(JDEncryptUtil.EncryptMessage("plain text", ref pEnc));
            var sEnc = Take(pEnc);
            Assert.NotEqual("plain text", sEnc);
            Assert.True(JDEncryptUtil.DecryptMessage(sEnc, ref pDec));
            Assert.Equal("plain text", Take(pDec));

            Assert.True(JDEncryptUtil.EncryptMessageWithPassword("pw", "plain text", ref pEnc));
            sEnc = Take(pEnc);
            // A wrong password is expected to return false, and pDec is then not handed to Take.
            Assert.False(JDEncryptUtil.DecryptMessageWithPassword("other", sEnc, ref pDec));
            Assert.True(JDEncryptUtil.DecryptMessageWithPassword("pw", sEnc, ref pDec));
            Assert.Equal("plain text", Take(pDec));

            // The UTF-8 helpers must round-trip non-ASCII text, and decrypting text that is not
            // cipher text returns null.
            Assert.Equal("指標 Ünïcode", Utils.DecryptMessageWithUTF8(Utils.EncryptMessageWithUTF8("指標 Ünïcode")));
            Assert.Null(Utils.DecryptMessageWithUTF8("not a cipher"));

            byte[] plain = Encoding.UTF8.GetBytes("bytes"), pw = Encoding.UTF8.GetBytes("key");
            int nLength = 0;
            // nLength is passed by ref: encryption sets it to the cipher length, and decryption
            // then overwrites it with the plain length, which Take uses.
            Assert.True(JDEncryptUtil.AES_Encrypt(plain, plain.Length, pw, pw.Length, ref pEnc, ref nLength));
            var cipher = Take(pEnc, nLength);
            Assert.True(JDEncryptUtil.AES_Decrypt(cipher, cipher.Length, pw, pw.Length, ref pDec, ref nLength));
            Assert.Equal(plain, Take(pDec, nLength));
        }
    }
}
