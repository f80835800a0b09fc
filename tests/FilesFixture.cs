using System;
using System.IO;
using System.Threading;
using Xunit;

/// <summary>
/// RouterSettings, RouterRuleCache and GlobalConfigProvider each keep the first path given to them
/// for the life of the process: this fixture gives them their test files before anything else
/// touches them. The settings and global files start missing.
/// </summary>
public class FilesFixture
{
    public const string AgentRules = @"[
  { ""Uid"": ""inactive"", ""IsActive"": false, ""AddressSpace"": ""never.example.net"" },
  {
    ""Uid"": ""route"",
    ""SenderPattern"": ""*@example.com"",
    ""AddressSpace"": ""relay.example.net"",
    ""AddressSpaceList"": [
      { ""RecipientPattern"": ""*@partner.example.org"", ""AddressSpace"": ""partner.example.org"" },
      { ""RecipientPattern"": ""bob@*"", ""AddressSpace"": ""bob.example.org"" },
      { ""RecipientPattern"": ""*@example.com"", ""AddressSpace"": ""*"" }
    ],
    ""IsPreventDeadLoop"": true,
    ""SbrHeader"": ""X-Routed: yes""
  }
]";

    public FilesFixture()
    {
        string folder = Path.Combine(Path.GetTempPath(), "pelsarix-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        SettingsFile = Path.Combine(folder, "settings.json");
        RulesFile = Path.Combine(folder, "rules.json");
        GlobalFile = Path.Combine(folder, "global.json");
        File.WriteAllText(RulesFile, AgentRules);

        RouterSettings.GetInstance(SettingsFile);
        RouterRuleCache.GetInstanceForPath(RulesFile);
        GlobalConfigProvider.InstanceFromPath(GlobalFile);
    }

    public string SettingsFile { get; private set; }

    public string RulesFile { get; private set; }

    public string GlobalFile { get; private set; }

    /// <summary>
    /// The files are looked at again at most every 5 seconds.
    /// </summary>
    public static void WaitForReread()
    {
        Thread.Sleep(5500);
    }
}

[CollectionDefinition("Files")]
public class FilesCollection : ICollectionFixture<FilesFixture>
{
}
