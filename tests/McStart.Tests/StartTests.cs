using System;
using System.IO;
using System.Xml.Linq;
using Dratezo.McStart.RevitPlugin;
using Dratezo.McStart.RevitPlugin.Utilities;
using Xunit;

namespace McStart.Tests
{
    /// <summary>
    /// RevitApplication.OnStartup does not run under Mono: the application object holds a
    /// List&lt;Symbol&gt; (WPF) and the ini file is read through kernel32. These test what the start
    /// rests on.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void ManifestMakesRevitLoadRevitApplicationUnderTheAssemblyGuid()
        {
            string assemblyPath = new Uri(typeof(RevitApplication).Assembly.CodeBase).LocalPath;
            XElement addIn = XDocument.Load(Path.Combine(Path.GetDirectoryName(assemblyPath), "Dratezo.McStart.RevitPlugin.addin"))
                                      .Root.Element("AddIn");

            Assert.Equal(RevitApplication.ApplicationId, new Guid(addIn.Element("AddInId").Value));
            Assert.Equal(typeof(RevitApplication).FullName, addIn.Element("FullClassName").Value);
            Assert.Equal(Path.GetFileName(assemblyPath), addIn.Element("Assembly").Value);
        }

        [Fact]
        public void MissingIniFileEndsTheStartAsFileNotFound()
        {
            var exception = Assert.Throws<FileNotFoundException>(() => new McStartIniFile());

            Assert.EndsWith("MC.ini", exception.FileName);
        }
    }
}
