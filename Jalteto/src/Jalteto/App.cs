/*
 * The data part of the application, beside its phone part (App.xaml and the root frame): the
 * Sterling store that FileSystemHelper caches file records in, created once with the first use of
 * App, and the image list and index that the image pages hand to the viewer.
 */
using System.Collections.Generic;
using System.Windows;
using CloudAPI_Task;
using StrerlingSerializerStore;
using Wintellect.Sterling;

namespace Jalteto
{
    public partial class App : Application
    {
        private static readonly SterlingEngine _engine;

        public static ISterlingDatabaseInstance Database { get; private set; }

        public IList<CARespFile> mediaList { get; set; }

        public int selectIndex { get; set; }

        static App()
        {
            _engine = new SterlingEngine();
            // TombstoneModel's table is keyed by a Type, which only TypeSerializer can store.
            _engine.SterlingDatabase.RegisterSerializer<TypeSerializer>();
            _engine.Activate();
            Database = _engine.SterlingDatabase.RegisterDatabase<JaltetoDataBase>();
        }
    }
}
