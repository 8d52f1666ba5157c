/*
 * Example host: does the chat client's part. It loads the plug-in, prints every event that the
 * plug-in raises, initializes it with the parameter string given as the first argument, and then
 * carries out the commands read from standard input.
 */
using System;
using Tallenix.ChatClient.Plugins.Framework;

namespace ExampleHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            IViewerPlugin plugin = new Tallenix.ChatClient.Plugins.Viewer.Sectra_23_2.Sectra_23_2();
            plugin.UserLoggedIn += (name, user) => Console.WriteLine("event UserLoggedIn: " + name + " " + user.userName);
            plugin.UserLoggedOut += () => Console.WriteLine("event UserLoggedOut");
            plugin.ExamOpened += exam => Console.WriteLine("event ExamOpened: " + Describe(exam));
            plugin.ExamMadeActive += exam => Console.WriteLine("event ExamMadeActive: " + Describe(exam));
            plugin.ExamClosed += exam => Console.WriteLine("event ExamClosed: " + Describe(exam));

            // Main needs at least one argument, the plug-in's parameter string, because args[0] is
            // read without a length check.
            plugin.Initialize(args[0]);
            Console.WriteLine("Initialize returned; commands: login USER, open ORG MRN ACCESSION, close ORG MRN ACCESSION, logout, quit");

            string line;
            // ReadLine returns null at the end of standard input, which ends the loop and Main
            // without calling Terminate; only the quit command calls it.
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries lets runs of spaces separate words, and a blank line yields
                // no words, so it is skipped.
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                // The case key joins the command word with the number of words after it, so "open
                // ORG1 MRN1 ACC1" becomes "open 3". A command given with the wrong number of words
                // falls to default, and Exam is reached only when indexes 1 to 3 exist.
                switch (words[0] + " " + (words.Length - 1))
                {
                    case "login 1":
                        // Only the user name is filled in, and the Boolean result is printed.
                        Console.WriteLine("Login returned " + plugin.Login(new PACSUserContext { userName = words[1] }));
                        break;
                    case "open 3":
                        plugin.OpenExam(Exam(words));
                        Console.WriteLine("OpenExam returned");
                        break;
                    case "close 3":
                        plugin.CloseExam(Exam(words));
                        Console.WriteLine("CloseExam returned");
                        break;
                    case "logout 0":
                        Console.WriteLine("Logout returned " + plugin.Logout());
                        break;
                    case "quit 0":
                        plugin.Terminate();
                        Console.WriteLine("Terminate returned");
                        return;
                    default:
                        Console.WriteLine("unknown command: " + line);
                        break;
                }
            }
        }

        private static PACSExamContext Exam(string[] words)
        {
            // Words 1 to 3 fill organization, MRN and accession in that order, the same order in
            // which Describe prints them.
            return new PACSExamContext { organization = words[1], mrn = words[2], accession = words[3] };
        }

        private static string Describe(PACSExamContext exam)
        {
            return exam.organization + " " + exam.mrn + " " + exam.accession;
        }
    }
}
