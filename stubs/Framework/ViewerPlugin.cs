/*
 * Stand-in for the chat client's plug-in contract, which can't be had here: only the members that
 * the client uses on a viewer plug-in and that the plug-in hands back to it.
 */
namespace Tallenix.ChatClient.Plugins.Framework
{
    public class PACSUserContext
    {
        public string userName { get; set; }
    }

    public class PACSExamContext
    {
        public string organization { get; set; }
        public string mrn { get; set; }
        public string accession { get; set; }
    }

    public delegate void PACSUserLoggedIn(string pluginName, PACSUserContext user);
    public delegate void PACSUserLoggedOut();
    public delegate void PACSExamOpened(PACSExamContext exam);
    public delegate void PACSExamMadeActive(PACSExamContext exam);
    public delegate void PACSExamClosed(PACSExamContext exam);

    public interface IViewerPlugin
    {
        event PACSUserLoggedIn UserLoggedIn;
        event PACSUserLoggedOut UserLoggedOut;
        event PACSExamOpened ExamOpened;
        event PACSExamMadeActive ExamMadeActive;
        event PACSExamClosed ExamClosed;

        string Name { get; }
        string Explanation { get; }

        void Initialize(string parameters);
        void Terminate();
        bool Login(PACSUserContext userContext);
        bool Logout();
        void OpenExam(PACSExamContext examContext);
        void CloseExam(PACSExamContext examContext);
    }
}
