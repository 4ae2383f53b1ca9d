using System;
using System.Collections.Generic;

namespace GAS.GameIndependent.Shared.Utility
{
    /// <summary>
    /// Parses the process command line and make it accessible through get methods.
    /// 
    /// A command line parameter is a string that starts with '-'.
    /// If no '=' exists in the command line parameter it's regarded as a key, otherwise
    /// everything after the first '=' is regarded as a value and everything before 
    /// as a key.
    /// 
    /// Command line arguments not starting with '-' are ignored.
    /// 
    /// </summary>
    public class GASCommandLine
    {
        /// <summary>
        /// Builds up a dictionary keeping the command line keys and values.
        /// </summary>
        /// <returns>A dictionary of keys (string) and values (string) extracted from the command line</returns>
        public static Dictionary<String, String> GetOptions()
        {
            // Index 0 is the program path, so the loop starts at 1.
            string[] lArgs = System.Environment.GetCommandLineArgs();
            Dictionary<String, String> lOptions = new Dictionary<String, String>();

            // Skip the first argument since it's the command line filename with path
            for (int i = 1; i < lArgs.Length; ++i)
            {
                // Empty arguments and arguments without a leading '-' are skipped.
                if (lArgs[i].Length == 0 || lArgs[i][0] != '-')
                    continue;

                // A lone "-" has no key, so it is dropped.
                if (lArgs[i].Length < 2)
                    continue;

                // Only the first '=' splits the argument. For example, "-a=b=c" gives key "a" and
                // value "b=c".
                int lIx = lArgs[i].IndexOf('=');

                // Add throws ArgumentException if a key repeats, as in "-x -x=1". Keys are
                // case-sensitive. "-a" and "-a=" both store "a" with an empty value.
                if (lIx < 0)
                    lOptions.Add(lArgs[i].Substring(1), String.Empty);
                else
                    if (lArgs[i].Length > lIx + 1)
                        lOptions.Add(lArgs[i].Substring(1, lIx - 1), lArgs[i].Substring(lIx + 1));
                    else
                        lOptions.Add(lArgs[i].Substring(1, lIx - 1), String.Empty);
            }

            return lOptions;
        }

        /// <summary>
        /// This is filled on the first GetOption or IsOption call and reused afterwards. GetOptions
        /// itself re-parses on every call.
        /// </summary>
        static Dictionary<String, String> pgmOptions = null;
        static string appName = null;

        private GASCommandLine() { }

        /// <summary>
        /// Get the value of a command line key
        /// </summary>
        /// <param name="key">Command line key to read value from</param>
        /// <param name="stdval">Default value</param>
        /// <returns>Value associated with key or default if that key doesn't exist</returns>
        public static String GetOption(String key, String stdval)
        {
            if (pgmOptions == null) pgmOptions = GetOptions();

            // A key given without a value returns String.Empty, not stdval.
            if (pgmOptions.ContainsKey(key))
                return pgmOptions[key];
            else
                return stdval;
        }

        /// <summary>
        /// Get the value associated with the key or return null if key doesn't exist
        /// </summary>
        /// <param name="key">Key to get value from</param>
        /// <returns>Value associated with key or null if key doesn't exist</returns>
        public static String GetOption(String key)
        {
            if (pgmOptions == null) pgmOptions = GetOptions();

            // null means the key was absent. String.Empty means it was given without a value.
            if (pgmOptions.ContainsKey(key))
                return pgmOptions[key];
            else
                return null;
        }

        /// <summary>
        /// Checks if a command line key exists
        /// </summary>
        /// <param name="key">Key to check</param>
        /// <returns>true if key was specified at the command line</returns>
        public static Boolean IsOption(String key)
        {
            if (pgmOptions == null) pgmOptions = GetOptions();

            return pgmOptions.ContainsKey(key);
        }

        /// <summary>
        /// Get the application name (the exe file name without path and extension)
        /// </summary>
        /// <returns>The application name</returns>
        public static String GetAppName()
        {
            // The name is computed once and cached.
            if (appName == null)
            {
                string lApName = Environment.GetCommandLineArgs()[0];
                // A backslash is looked for first, then '/'. With neither, lLastSlash is -1 and
                // the whole string is kept. For example, "C:\Games\Launch.EXE" becomes "Launch".
                int lLastSlash = lApName.LastIndexOf("\\");
                if (lLastSlash < 0)
                    lLastSlash = lApName.LastIndexOf('/');
                lApName = lApName.Substring(lLastSlash + 1, lApName.Length - lLastSlash - 1);

                // The check is case-insensitive. Only ".exe" is stripped and other extensions
                // stay.
                if (lApName.ToLower().EndsWith(".exe"))
                    lApName = lApName.Substring(0, lApName.Length - 4);

                appName = lApName;
            }

            return appName;
        }
    }
}
