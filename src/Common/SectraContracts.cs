/*
 * What a viewer integration takes: its settings, the requests it carries out, and the callbacks
 * through which it tells its owner what the viewer did.
 */
using System.Collections.Generic;
using Plugin.Client.Common.Models;

namespace Plugin.Client.Common.Viewer.Sectra
{
    public class SectraOptions
    {
        /// <summary>Base64 of a 16, 24 or 32-byte AES key.</summary>
        public string AesKey { get; set; }
        /// <summary>The viewer's launch address; the encrypted query is appended to it.</summary>
        public string LaunchUrl { get; set; }
        public string PatientIdIssuer { get; set; }
        public string AccessionNumberGroupId { get; set; }
        public string ViewIdentifier { get; set; }
        /// <summary>The program started with the launch URL as its argument.</summary>
        public string LaunchBrowserPath { get; set; }
        public bool ShowBrowser { get; set; }
        public bool ClosePopup { get; set; }
    }

    public interface IPacsIntegration
    {
        bool Login(LoginRequest request);
        bool Logout();
        void Open(ExamContext exam);
        void Close(ExamContext exam);
    }

    public interface IPacsCallback
    {
        void ExamOpened(ExamContext exam);
        void ExamClosed(ExamContext exam);
        void ExamsLinked(List<ExamContext> exams);
        void LoggedIn();
        void LoggedOut();
        void LoginFailed();
    }
}
