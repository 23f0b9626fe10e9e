using System.IO;
using System.Threading;

namespace FSharpSampleTask
{
    public partial class CheckDBBuild
    {
        // The assembly's start-up runs once, when the task is first used.
        static CheckDBBuild()
        {
            Bootstrap.BuildState.Initialize();
        }

        public CheckDBBuild()
        {
            logger = Log;
            Volatile.Write(ref InitCounter, 1);
        }

        // True when the sample database opens, with the same settings as setup.exe.
        public bool DBReady
        {
            get
            {
                return SqlSetupSample.SampleDatabase.CanOpen();
            }
        }
    }

    public static partial class Program
    {
        public const string fileName = "SampleProject.proj";

        public static bool isReadonly(string path)
        {
            return new FileInfo(path).IsReadOnly;
        }

        public static void setReadonly(string path, bool value)
        {
            new FileInfo(path).IsReadOnly = value;
        }
    }
}
