/*
 * Starts the editor. The user picks a project, then settings, type definitions, banks and plug-ins
 * are loaded in that order behind a splash screen before the main window opens on the project. Any
 * failure while loading is reported and shuts the application down, and the splash screen closes
 * on every path. The class also serves the running editor with a helper that syncs a platform's
 * build output and a hook that asks the game to display a selected object.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using rage;
using rage.ToolLib;
using Rave.Controls.Forms.Popups;
using Rave.Instance;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Utils;

namespace Rave
{
    /// <summary>
    /// The editor's start: the project picked from the project list is loaded (EditorStart), then the
    /// main window is made and shown on it.
    /// </summary>
    public partial class App : Application
    {
        public static App Instance
        {
            get { return (App)Current; }
        }

        /// <summary>
        /// Gets the latest of a platform's runtime data (its build output, what the game loads).
        /// </summary>
        public static bool GetLatestRuntimeData(string platform, out string message)
        {
            // The platform must match a configured PlatformTag exactly, and getting latest must be
            // enabled for it. Otherwise nothing is synced and the message says why.
            PlatformSetting platformSetting = Configuration.PlatformSettings.FirstOrDefault(setting => setting.PlatformTag == platform);
            if (platformSetting == null || !platformSetting.GetLatestEnabled)
            {
                message = "Getting the latest runtime data is not enabled for " + platform;
                return false;
            }
            // The placeholder is replaced ignoring case and trailing slashes are trimmed. For
            // example, a BuildOutput of "D:/out/{Platform}/" for PC becomes the request
            // "D:/out/PC/...".
            string buildOutput = Regex.Replace(platformSetting.BuildOutput, "{platform}", platform, RegexOptions.IgnoreCase);
            if (RaveInstance.AssetManager.GetLatest(buildOutput.TrimEnd('/', '\\') + "/..."))
            {
                message = "Got the latest runtime data for " + platform;
                return true;
            }
            message = "Failed to get the latest runtime data for " + platform;
            return false;
        }

        /// <summary>
        /// An object was selected in a browser: the game is asked to show it.
        /// </summary>
        public void OnObjectSelect(IObjectInstance objectInstance)
        {
            if (objectInstance != null)
            {
                // Both the type and the name are sent as hash keys, not as strings.
                RaveInstance.RemoteControl.ViewObject(new Hash { Value = objectInstance.Type }.Key, new Hash { Value = objectInstance.Name }.Key);
            }
        }

        public void LoadTypeDefinitions()
        {
            EditorStart.LoadTypeDefinitions();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Logging is set up first so that any later error has a log directory.
            ErrorManager.Init(EditorStart.LogDirectory);
            var projects = new audProjectList(EditorStart.ProjectListPath);
            audProjectEntry project = frmProjectSelect.Select(projects.Projects);
            if (project == null)
            {
                // Closing the project picker ends the application before any splash screen or
                // loading happens.
                Shutdown();
                return;
            }
            EditorStart.RememberProject(projects, project);

            frmSplashScreen.ShowSplashScreen();
            try
            {
                frmSplashScreen.SetText("Loading settings");
                // The steps run in this fixed order. An exception in any of them skips the rest
                // and shuts the application down.
                EditorStart.LoadConfiguration(project);
                frmSplashScreen.SetText("Loading type definitions");
                EditorStart.LoadTypeDefinitions();
                frmSplashScreen.SetText("Loading banks");
                EditorStart.LoadBanks();
                frmSplashScreen.SetText("Loading plug-ins");
                EditorStart.LoadPlugins();
                EditorStart.StartRemoteControl();

                var mainWindow = new MainWindow();
                MainWindow = mainWindow;
                mainWindow.Init();
                if (!mainWindow.LoadProject(project))
                {
                    Shutdown();
                    return;
                }
                mainWindow.Show();
                // The window handle is recorded only after Show, once the window is on screen.
                RaveInstance.ActiveWindow = mainWindow.WindowHandle;
            }
            catch (Exception exception)
            {
                ErrorManager.HandleException("Opening project " + project.Name, exception);
                Shutdown();
            }
            finally
            {
                frmSplashScreen.CloseSplashScreen();
            }
        }
    }
}
