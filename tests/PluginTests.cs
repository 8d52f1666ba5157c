/*
 * One test a job, through the real plug-in joined by Initialize to the real URL-launch integration,
 * which starts the viewer stand-in from stubs/.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Tallenix.ChatClient.Plugins.Framework;
using Xunit;
using ViewerPlugin = Tallenix.ChatClient.Plugins.Viewer.Sectra_23_2.Sectra_23_2;

namespace Sectra_23_2.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Base64 text of the AES key. The URL test decodes it again to decrypt what was launched.
        /// </summary>
        private const string Key = "MDEyMzQ1Njc4OWFiY2RlZg==";
        /// <summary>
        /// The prefix that the launched URL must start with. The test never opens this address; it
        /// is only passed to the launch script as text.
        /// </summary>
        private const string LaunchUrl = "https://viewer.invalid/launch?q=";
        /// <summary>
        /// The launch program that the integration starts, resolved next to the test binaries.
        /// </summary>
        private static readonly string Viewer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "viewer.sh");

        private static ViewerPlugin Initialized(string browserPath)
        {
            var plugin = new ViewerPlugin();
            // The caret-separated parameter string. The URL test confirms that the key, launch
            // address, ISSUER, GROUP and VIEW reach the launched query.
            plugin.Initialize(Key + "^" + LaunchUrl + "^ISSUER^GROUP^VIEW^" + browserPath + "^0^1");
            return plugin;
        }

        [Fact]
        public void Login_raises_UserLoggedIn_with_the_name_and_the_same_user()
        {
            var plugin = Initialized(Viewer);
            var user = new PACSUserContext { userName = "alice" };
            string name = null;
            PACSUserContext received = null;
            plugin.UserLoggedIn += (n, u) => { name = n; received = u; };

            Assert.True(plugin.Login(user));
            Assert.Equal(plugin.Name, name);
            // Same checks identity, so the event must pass on the caller's user object rather than
            // an equal copy.
            Assert.Same(user, received);
        }

        [Fact]
        public void Login_whose_launch_fails_returns_false_without_UserLoggedIn()
        {
            // A missing program makes the launch throw. The integration then reports LoginFailed
            // and returns false, and UserLoggedIn must stay unraised.
            var plugin = Initialized("/nonexistent/viewer");
            var raised = false;
            plugin.UserLoggedIn += (n, u) => raised = true;

            Assert.False(plugin.Login(new PACSUserContext { userName = "alice" }));
            Assert.False(raised);
        }

        [Fact]
        public void OpenExam_and_CloseExam_raise_their_events_with_the_same_exam()
        {
            var plugin = Initialized(Viewer);
            PACSExamContext opened = null, closed = null;
            plugin.ExamOpened += e => opened = e;
            plugin.ExamClosed += e => closed = e;
            var exam = new PACSExamContext { organization = "ORG1", mrn = "MRN1", accession = "ACC1" };

            plugin.OpenExam(exam);
            plugin.CloseExam(exam);

            // If either event was not raised, its variable stays null, and reading its fields
            // fails the test.
            foreach (var received in new[] { opened, closed })
            {
                Assert.Equal("ORG1", received.organization);
                Assert.Equal("MRN1", received.mrn);
                Assert.Equal("ACC1", received.accession);
            }
        }

        [Fact]
        public void OpenExam_launches_the_url_with_the_exam_query_encrypted_under_the_key()
        {
            // The script must write the URL it receives to a file named after itself with .url
            // appended, since that file is read back below.
            var capture = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "capture.sh");
            Initialized(capture).OpenExam(new PACSExamContext { organization = "ORG1", mrn = "MRN1", accession = "ACC1" });

            var url = File.ReadAllText(capture + ".url").Trim();
            Assert.StartsWith(LaunchUrl, url);
            // The Base64 after the prefix was escaped by Launch, so it is unescaped first and then
            // decoded into the IV followed by the cipher text.
            var sent = Convert.FromBase64String(Uri.UnescapeDataString(url.Substring(LaunchUrl.Length)));
            // The first 16 bytes, one AES block, are the IV, and the rest is the cipher text. A
            // default Aes object matches the defaults that Encrypt encrypted with.
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(Convert.FromBase64String(Key), sent.Take(16).ToArray()))
            {
                // The fields keep the order of ExamFields, and none of these values needs
                // escaping.
                Assert.Equal(
                    "action=open&patient_id=MRN1&patient_id_issuer=ISSUER&organization=ORG1&accession=ACC1&accession_group=GROUP&view=VIEW",
                    Encoding.UTF8.GetString(decryptor.TransformFinalBlock(sent, 16, sent.Length - 16)));
            }
        }

        [Fact]
        public void Logout_and_Terminate_raise_UserLoggedOut_and_Logout_before_Initialize_returns_false()
        {
            // Before Initialize the plug-in has no integration, and Logout returns false.
            Assert.False(new ViewerPlugin().Logout());

            var plugin = Initialized(Viewer);
            var loggedOut = 0;
            plugin.UserLoggedOut += () => loggedOut++;

            Assert.True(plugin.Logout());
            plugin.Terminate();
            // Two counts are expected, one from Logout and one from Terminate.
            Assert.Equal(2, loggedOut);
        }
    }
}
