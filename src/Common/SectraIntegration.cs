/*
 * Drives the viewer workstation by URL launch. Each request becomes a query string, which is
 * encrypted with AES under the configured key (a fresh IV goes in front of the cipher text, and
 * both are sent as Base64) and appended to LaunchUrl; the program at LaunchBrowserPath is started
 * with that URL. Once a launch has gone through, the matching callback is raised.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Plugin.Client.Common.Models;

namespace Plugin.Client.Common.Viewer.Sectra
{
    public class SectraIntegration : IPacsIntegration
    {
        /// <summary>How long a popup may take to hand the URL on before ClosePopup ends it.</summary>
        private const int PopupTimeoutMilliseconds = 10000;

        private readonly SectraOptions _options;
        private readonly IPacsCallback _callback;

        public SectraIntegration(SectraOptions options, IPacsCallback callback)
        {
            _options = options;
            _callback = callback;
        }

        /// <summary>
        /// Returns false, after LoginFailed, when the launch fails.
        /// </summary>
        public bool Login(LoginRequest request)
        {
            try
            {
                Launch("login", "user", request.UserName, "domain", request.Domain);
            }
            catch (Exception)
            {
                _callback.LoginFailed();
                return false;
            }
            _callback.LoggedIn();
            return true;
        }

        public bool Logout()
        {
            try
            {
                Launch("logout");
            }
            catch (Exception)
            {
                return false;
            }
            _callback.LoggedOut();
            return true;
        }

        /// <summary>
        /// Throws when the launch fails.
        /// </summary>
        public void Open(ExamContext exam)
        {
            Launch("open", ExamFields(exam));
            _callback.ExamOpened(exam);
        }

        public void Close(ExamContext exam)
        {
            Launch("close", ExamFields(exam));
            _callback.ExamClosed(exam);
        }

        private string[] ExamFields(ExamContext exam)
        {
            return new[]
            {
                "patient_id", exam.MRN, "patient_id_issuer", _options.PatientIdIssuer,
                "organization", exam.Org,
                "accession", exam.Accession, "accession_group", _options.AccessionNumberGroupId,
                "view", _options.ViewIdentifier
            };
        }

        /// <summary>
        /// Starts the launch program for the action; fields alternate between name and value.
        /// </summary>
        private void Launch(string action, params string[] fields)
        {
            var query = "action=" + action;
            for (var i = 0; i < fields.Length; i += 2)
                query += "&" + fields[i] + "=" + Uri.EscapeDataString(fields[i + 1] ?? "");

            var url = _options.LaunchUrl + Uri.EscapeDataString(Encrypt(query));
            var process = Process.Start(new ProcessStartInfo(_options.LaunchBrowserPath, url)
            {
                UseShellExecute = false,
                CreateNoWindow = !_options.ShowBrowser
            });
            if (_options.ClosePopup && !process.WaitForExit(PopupTimeoutMilliseconds))
                process.Kill();
        }

        private string Encrypt(string text)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(_options.AesKey);
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(text);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
                }
            }
        }
    }
}
