/*
 * Starts the checker window after registering a resolver that loads missing assemblies from copies
 * embedded in this executable.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace EnvChecker
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Load Embeded DLLS from resources
            LoadDllFromResource();

            // Start the application
            Application.Run(new Form1() {
                // initial size of the window
                Width = 700,
                Height = 700
            });
        }
        static void LoadDllFromResource()
        {
            // Registered before Form1 is created, so any referenced assembly the runtime cannot
            // find is served from an embedded copy.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                // A request for an assembly named Foo maps to the resource EnvChecker.dll.Foo.dll;
                // returning null lets the load fail as usual.
                string resourceName = "EnvChecker.dll." + new AssemblyName(args.Name).Name + ".dll";
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    if (stream != null)
                    {
                        byte[] bContent = new byte[stream.Length];
                        stream.Read(bContent, 0, bContent.Length);
                        return Assembly.Load(bContent);
                    }
                    return null;
                }
            };
        }
    }
}
