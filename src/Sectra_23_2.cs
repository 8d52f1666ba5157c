/*
 * Connects the host's viewer-plugin interface to an IPacsIntegration and relays that integration's
 * callbacks back as host events. Initialize must run first: it splits the '^'-delimited parameter
 * string into SectraOptions and builds the integration with this object as its callback target.
 * Login, Logout, OpenExam and CloseExam copy host contexts into the integration's models and log
 * each request. Failures are caught, so these calls return false or only log. Login keeps the user
 * context for the later LoggedIn callback, and all logging goes through the shared SectraLogger.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using Plugin.Client.Common;
using Plugin.Client.Common.Helpers;
using Plugin.Client.Common.Models;
using Plugin.Client.Common.Viewer.Sectra;
using Tallenix.ChatClient.Plugins.Framework;
using ExamContext = Plugin.Client.Common.Models.ExamContext;
using PACSExamContext = Tallenix.ChatClient.Plugins.Framework.PACSExamContext;
using PACSUserContext = Tallenix.ChatClient.Plugins.Framework.PACSUserContext;

namespace Tallenix.ChatClient.Plugins.Viewer.Sectra_23_2
{
    public class Sectra_23_2 : IViewerPlugin, IPacsCallback
    {
        #region Events

        public event PACSUserLoggedIn UserLoggedIn;
        public event PACSUserLoggedOut UserLoggedOut;
        public event PACSExamOpened ExamOpened;
        public event PACSExamMadeActive ExamMadeActive;
        public event PACSExamClosed ExamClosed;

        #endregion

        /// <summary>
        /// Set only by Initialize, so every call that uses it needs Initialize to have run first.
        /// </summary>
        private IPacsIntegration _integration;

        public string Name { get; } = "Sectra_23_2";
        public string Explanation { get; } = "Opens exams in the PACS image viewer workstation through an AES-encrypted launch URL.";

        public void Initialize(string parameters)
        {
            // The first field is the AES key, so it is masked before the parameter string is
            // logged.
            Log("Initializing with parameters: " + MaskKey(parameters));
            // The string must hold at least eight '^'-separated fields, in the order read below,
            // or the indexing throws. Flags count as on only when exactly "1", so "true" is off.
            var settings = parameters.Split('^');

            // This part retrieves the parameters entered on the Client side
            // They control how the Sectra behaves
            var options = new SectraOptions()
            {
                AesKey = settings[0],
                LaunchUrl = settings[1],
                PatientIdIssuer = settings[2],
                AccessionNumberGroupId = settings[3],
                ViewIdentifier = settings[4],
                LaunchBrowserPath = settings[5],
                ShowBrowser = settings[6] == "1",
                ClosePopup = settings[7] == "1"
            };
            // Passing this makes the integration's IPacsCallback events arrive at the Callbacks
            // region below.
            _integration = new SectraIntegration(options, this);
        }

        /// <summary>
        /// Replaces everything before the first '^' with "***", so "abc^def^1" becomes "***^def^1".
        /// With no '^' the whole string is hidden, and null stays null.
        /// </summary>
        private static string MaskKey(string parameters)
        {
            if (parameters == null)
                return null;
            var index = parameters.IndexOf('^');
            return index < 0 ? "***" : "***" + parameters.Substring(index);
        }

        public void Terminate()
        {
            // Logout catches its own exceptions, and its result is ignored here.
            Logout();
        }

        /// <summary>
        /// Written by Login before the attempt, even if the attempt fails, and read by the LoggedIn
        /// callback.
        /// </summary>
        private PACSUserContext loggedInUser;

        /// <summary>
        ///     Fires the login attempt and returns the success/failure status
        /// </summary>
        /// <param name="userContext"></param>
        /// <returns></returns>
        public bool Login(PACSUserContext userContext)
        {
            try
            {
                Log("Attempting log in for user: " + userContext.userName);
                loggedInUser = userContext;
                // Any exception while building or sending the request yields false instead of
                // reaching the host.
                return _integration.Login(new LoginRequest()
                {
                    UserName = userContext.userName,
                    Domain = GetCurrentDomain()
                });
            }
            catch (Exception ex)
            {
                LogError("Unable to log in", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns an empty name when the current Active Directory domain cannot be found, for
        /// example off-domain, so Login still goes ahead.
        /// </summary>
        private string GetCurrentDomain()
        {
            try
            {
                return Domain.GetCurrentDomain().Name;
            }
            catch (Exception)
            {
                Log("Error: Not able to detect current domain name.");
                return "";
            }
            
        }

        public bool Logout()
        {
            try
            {
                Log("Logging out...");
                // If Initialize never ran, _integration is null and this throws, and the catch
                // below turns that into false.
                return _integration.Logout();
            }
            catch (Exception ex)
            {
                LogError("Logout failed", ex);
                return false;
            }
        }

        public void OpenExam(PACSExamContext examContext)
        {
            try
            {
                Log("Opening exam " + JsonConverter.SerializeObject(examContext));
                _integration.Open(new ExamContext()
                {
                    Org = examContext.organization,
                    MRN  = examContext.mrn,
                    Accession = examContext.accession
                });
            }
            catch (Exception ex)
            {
                // The failure is only logged, so the host gets no result or event for it.
                LogError("Failed to open exam", ex);
            }
        }

        public void CloseExam(PACSExamContext examContext)
        {
            try
            {
                Log("Closing exam " + JsonConverter.SerializeObject(examContext));
                _integration.Close(new ExamContext()
                {
                    Org = examContext.organization,
                    MRN = examContext.mrn,
                    Accession = examContext.accession
                });
            }
            catch (Exception ex)
            {
                LogError("Failed to close exam", ex);
            }
        }

        #region Logger

        public void Log(string message)
        {
            SectraLogger.GetLogger().Information(message);
        }

        public void LogError(string message, Exception e)
        {
            // Appends the exception's ToString, so the type, message and stack trace land on one
            // log line.
            SectraLogger.GetLogger().Error(message + " " + e);
        }

        #endregion

        #region Callbacks

        /// <summary>
        ///     Triggers when a PACS exam is closed from sectra
        /// </summary>
        /// <param name="examContext"></param>
        void IPacsCallback.ExamClosed(ExamContext examContext)
        {
            // Implemented explicitly because the class also has an event named ExamClosed. The
            // viewer's exam is copied field by field into a host PACSExamContext.
            Log("Received event -> ExamClosed: " + JsonConverter.SerializeObject(examContext));
            ExamClosed?.Invoke(new PACSExamContext()
            {
                organization = examContext.Org,
                mrn = examContext.MRN,
                accession = examContext.Accession
            });
        }

        /// <summary>
        ///     Triggers when a PACS exam is opened within sectra
        /// </summary>
        /// <param name="examContext"></param>
        void IPacsCallback.ExamOpened(ExamContext examContext)
        {
            // Same mapping as ExamClosed, and the event is raised only when the host has
            // subscribed.
            Log("Received event -> ExamOpened: " + JsonConverter.SerializeObject(examContext));
            ExamOpened?.Invoke(new PACSExamContext()
            {
                organization = examContext.Org,
                mrn = examContext.MRN,
                accession = examContext.Accession
            });
        }

        public void ExamsLinked(List<ExamContext> exams)
        {
            // Linked exams are only logged, and no host event is raised.
            Log("Linking event was called:  " + JsonConverter.SerializeObject(exams));
        }

        public void LoggedOut()
        {
            Log("Received event -> LoggedOut");
            UserLoggedOut?.Invoke();
        }

        public void LoggedIn()
        {
            // Uses the context stored by an earlier Login and passes that same object to the host
            // along with Name.
            Log("Received event -> LoggedIn user: " + loggedInUser.userName);
            UserLoggedIn?.Invoke(Name, loggedInUser);
        }

        public void LoginFailed()
        {
            // Only logs, and no host event signals the failure.
            LogError("Login failed", new Exception("Login Attempt Failed"));
        }

        #endregion
    }
}
