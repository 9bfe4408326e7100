// Stand-in for SWE's API (EwAPI): the application, its environment and settings, the project manager,
// the libraries, and the add-in surface (add-ins named in the settings register commands by name).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using EwAPI.State;
using static EwAPI.Result;

namespace EwAPI
{
    /// <summary>
    /// Connects to the application whose state lies in the folder named by SWE_DATA_DIR.
    /// </summary>
    public class EwInteropFactoryX
    {
        private readonly Store store = new Store();
        private EwApplicationX application;

        // Any key is taken; no licence is checked.
        public EwApplicationX getEwApplication(string key, out EwErrorCode errorCode) =>
            Ok(application ?? (application = new EwApplicationX(store)), out errorCode);
    }

    public interface EwAddInX
    {
        EwErrorCode onConnect(EwApplicationX application);
        EwErrorCode onDisconnect();
    }

    public interface EwCommandX
    {
        string getName(out EwErrorCode errorCode);
        EwErrorCode execute(EwCommandContextX context);
    }

    public class EwCommandContextX
    {
        private readonly string arguments;

        internal EwCommandContextX(string arguments)
        {
            this.arguments = arguments;
        }

        public string getArguments(out EwErrorCode errorCode) => Ok(arguments, out errorCode);
    }

    public class EwApplicationX
    {
        private readonly Store store;
        private readonly Dictionary<string, EwCommandX> commands = new Dictionary<string, EwCommandX>();

        internal EwApplicationX(Store store)
        {
            this.store = store;
            LoadAddIns();
        }

        // Each add-in assembly named in the settings (relative to the program's folder) that is present
        // is loaded, every EwAddInX in it is connected, and it is disconnected when the process ends.
        private void LoadAddIns()
        {
            foreach (var addIn in store.Env().AddIns)
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, addIn.Assembly);
                if (!File.Exists(path))
                {
                    continue;
                }

                try
                {
                    foreach (var type in Assembly.LoadFrom(path).GetTypes().Where(t => typeof(EwAddInX).IsAssignableFrom(t) && !t.IsAbstract))
                    {
                        var instance = (EwAddInX)Activator.CreateInstance(type);
                        instance.onConnect(this);
                        AppDomain.CurrentDomain.ProcessExit += (sender, e) => instance.onDisconnect();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine($"SWE: add-in {path} could not be loaded: {e.Message}");
                }
            }
        }

        public EwErrorCode addCommand(EwCommandX command)
        {
            var name = command.getName(out var errorCode);
            if (errorCode == EwErrorCode.EW_NO_ERROR)
            {
                commands[name] = command;
            }

            return errorCode;
        }

        public EwErrorCode removeCommand(EwCommandX command)
        {
            var name = command.getName(out var errorCode);
            return errorCode != EwErrorCode.EW_NO_ERROR ? errorCode
                : commands.Remove(name) ? EwErrorCode.EW_NO_ERROR : EwErrorCode.EW_UNKNOWN_COMMAND;
        }

        public EwEnvironmentX getEwEnvironment(out EwErrorCode errorCode) => Ok(new EwEnvironmentX(store), out errorCode);

        public EwApplicationSettingsX getEwApplicationSettings(out EwErrorCode errorCode) => Ok(new EwApplicationSettingsX(store), out errorCode);

        public EwProjectX getEwProjectCurrent(out EwErrorCode errorCode)
        {
            int id = store.Env().CurrentProject;
            if (store.Project(id) == null)
            {
                errorCode = EwErrorCode.EW_NO_ACTIVEPROJECT;
                return null;
            }

            errorCode = EwErrorCode.EW_NO_ERROR;
            return new EwProjectX(store, id);
        }

        public EwErrorCode openEwProjectID(int id)
        {
            if (store.Project(id) == null)
            {
                return EwErrorCode.EW_OBJECT_NOT_FOUND;
            }

            store.EditEnv(env => env.CurrentProject = id);
            return EwErrorCode.EW_NO_ERROR;
        }

        public EwErrorCode closeEwProjectID(int id)
        {
            store.EditEnv(env => env.CurrentProject = env.CurrentProject == id ? 0 : env.CurrentProject);
            return EwErrorCode.EW_NO_ERROR;
        }

        public string getApplicationVersion() => "SWE stand-in " + typeof(EwApplicationX).Assembly.GetName().Version;

        public void activate()
        {
            // Only a line is printed and no window is activated, unlike the SWE API, which brings
            // its window to the front.
            Console.WriteLine("SWE: the application window is brought to the front");
        }

        /// <summary>
        /// The first word names the command; the rest of the line is its argument string.
        /// </summary>
        public EwErrorCode runCommand(string command)
        {
            var line = command.Trim();
            int space = line.IndexOf(' ');
            var name = space < 0 ? line : line.Substring(0, space);
            var arguments = space < 0 ? "" : line.Substring(space + 1).Trim();
            if (name == "ewNewProjectNoProperties")
            {
                return NewProject(Regex.Matches(arguments, "\"[^\"]*\"|\\S+").Cast<Match>().Select(m => m.Value.Trim('"')).ToArray());
            }

            return commands.TryGetValue(name, out var registered) ? registered.execute(new EwCommandContextX(arguments)) : EwErrorCode.EW_UNKNOWN_COMMAND;
        }

        // "ewNewProjectNoProperties <name> <language>", a name with spaces in quotes: an empty project, made current.
        private EwErrorCode NewProject(string[] words)
        {
            if (words.Length == 0)
            {
                return EwErrorCode.EW_INVALID_PARAMETER;
            }

            var project = new ProjectData { Id = store.NewProjectId(), Name = words[0] };
            project.Languages.Add(words.Length > 1 ? words[1].ToLowerInvariant() : store.Env().Language);
            store.Save(project);
            return openEwProjectID(project.Id);
        }
    }

    public class EwApplicationSettingsX
    {
        private readonly Store store;

        internal EwApplicationSettingsX(Store store)
        {
            this.store = store;
        }

        /// <summary>
        /// The requested setting is ignored, and every request gives the environment's language.
        /// The SWE API instead returns the value of the setting asked for.
        /// </summary>
        public dynamic getValue(EwApplicationSettingsValue value, out EwErrorCode errorCode) => Ok(store.Env().Language, out errorCode);
    }

    public class EwEnvironmentX
    {
        private readonly Store store;

        internal EwEnvironmentX(Store store)
        {
            this.store = store;
        }

        public EwProjectManagerX getEwProjectManager(out EwErrorCode errorCode) => Ok(new EwProjectManagerX(store), out errorCode);

        public EwLibraryManagerX getEwLibraryManager(out EwErrorCode errorCode) => Ok(new EwLibraryManagerX(store), out errorCode);

        public EwClassificationManagerX getEwClassificationManager(out EwErrorCode errorCode) => Ok(new EwClassificationManagerX(store), out errorCode);

        public EwManufacturerPartManagerX getEwManufacturerPartManager(out EwErrorCode errorCode) => Ok(new EwManufacturerPartManagerX(store), out errorCode);

        public EwCableReferenceManagerX getEwCableReferenceManager(out EwErrorCode errorCode) => Ok(new EwCableReferenceManagerX(store), out errorCode);

        public string getValue(string name, out EwErrorCode errorCode)
        {
            var value = store.Setting(name);
            errorCode = value == null ? EwErrorCode.EW_OBJECT_NOT_FOUND : EwErrorCode.EW_NO_ERROR;
            return value;
        }

        public string getHostname(out EwErrorCode errorCode) => Ok(store.Env().Host, out errorCode);

        public string getUserID(out EwErrorCode errorCode) => Ok(store.Env().User, out errorCode);

        public string getPassword(out EwErrorCode errorCode) => Ok(store.Env().Password, out errorCode);

        public bool getCopy3DParts(out EwErrorCode errorCode) => Ok(store.Env().Copy3DParts, out errorCode);

        // The folder that relative 3D part paths of the catalog are resolved against.
        public string getSOLIDWORKSFolderPath() => Path.Combine(store.Dir, store.Env().PartsFolder);
    }

    public class EwProjectManagerX
    {
        private readonly Store store;

        internal EwProjectManagerX(Store store)
        {
            this.store = store;
        }

        public EwProjectX findEwProjectByID(int id, out EwErrorCode errorCode)
        {
            var project = new EwProjectX(store, id);
            return project.Ref.Get(out errorCode) == null ? null : project;
        }

        public dynamic getEwProjectArray(out EwErrorCode errorCode) =>
            Ok(store.ProjectIds().Select(id => (object)new EwProjectX(store, id)).ToArray(), out errorCode);

        /// <summary>
        /// Restores the project held in an archive written by exportToPDM as a new project and
        /// returns its id.
        /// </summary>
        public dynamic unarchive(string archivePath, bool option, out EwErrorCode errorCode)
        {
            archivePath = Export.Local(archivePath);
            if (!File.Exists(archivePath))
            {
                errorCode = EwErrorCode.EW_OBJECT_NOT_FOUND;
                return new int[0];
            }

            int id = store.NewProjectId();
            ZipFile.ExtractToDirectory(archivePath, store.ProjectDir(id));
            var project = store.Project(id);
            if (project == null)
            {
                Directory.Delete(store.ProjectDir(id), true);
                errorCode = EwErrorCode.EW_INVALID_PARAMETER;
                return new int[0];
            }

            project.Id = id;
            store.Save(project);
            errorCode = EwErrorCode.EW_NO_ERROR;
            return new[] { id };
        }
    }

    public class EwLibraryManagerX
    {
        private readonly Store store;

        internal EwLibraryManagerX(Store store)
        {
            this.store = store;
        }

        public dynamic getEwLibraryArray(out EwErrorCode errorCode) =>
            Ok(store.Env().Libraries.Select(name => (object)new EwLibraryX(name)).ToArray(), out errorCode);
    }

    public class EwLibraryX
    {
        private readonly string name;

        internal EwLibraryX(string name)
        {
            this.name = name;
        }

        public string getName(out EwErrorCode errorCode) => Ok(name, out errorCode);
    }
}
