using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using static SqlServerStandIn.Program;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SampleDatabaseTests
{
    static readonly string Output = AppDomain.CurrentDomain.BaseDirectory;

    static SampleDatabaseTests()
    {
        Start();
    }

    static string Build()
    {
        var start = new ProcessStartInfo("xbuild", "CheckDB.targets") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Output };
        using (Process xbuild = Process.Start(start))
        {
            // Reading all output before WaitForExit keeps xbuild from blocking on a full output
            // pipe.
            string output = xbuild.StandardOutput.ReadToEnd();
            xbuild.WaitForExit();
            Assert.Contains("Build succeeded.", output);
            return output;
        }
    }

    [Fact]
    public void SetupCreatesTheDatabaseThenFindsItReady()
    {
        lock (Databases) Databases.Remove("FSharpSample");
        var console = new StringWriter();
        Console.SetOut(console);
        SqlSetupSample.Program.checkSqlSetup();
        // The second call finds the database the first one created, so exactly one creation line
        // and one ready line are expected.
        SqlSetupSample.Program.checkSqlSetup();
        Assert.Equal("Created the database FSharpSample with CreateSqlDatabase.sql." + Environment.NewLine + "The database FSharpSample is ready." + Environment.NewLine, console.ToString());
    }

    [Fact]
    public void BuildWarnsWhileTheDatabaseIsNotReady()
    {
        lock (Databases) Databases.Remove("FSharpSample");
        Assert.Contains("warning : the database is not ready", Build());
    }

    [Fact]
    public void BuildDropsTheLinesThatBeginWithHashFromTheReadOnlySampleProjectOnceTheDatabaseIsReady()
    {
        string sample = Path.Combine(Output, "SampleProject", "SampleProject.proj");
        // Only a line whose first character is # should be dropped; the indented one stays.
        File.WriteAllLines(sample, new[] { "# dropped", "kept", "  # kept" });
        File.SetAttributes(sample, FileAttributes.ReadOnly);
        lock (Databases) Databases.Add("FSharpSample");
        Assert.DoesNotContain("warning", Build());
        Assert.Equal(new[] { "kept", "  # kept" }, File.ReadAllLines(sample));
        // The build must also clear the read-only attribute set above.
        Assert.False(new FileInfo(sample).IsReadOnly);
    }
}
