// The host's part: a stand-in for SketchUp's start-up. It boots Debian's Ruby inside this process
// and loads the SketchUp stand-in written in Ruby (sketchup/*.rb beside this assembly).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SketchupHost
{
    public static class Host
    {
        private const string Ruby = "libruby-3.1.so.3.1";
        private const int SIGBUS = 7;
        private const int SIGSEGV = 11;

        /// <summary>
        /// The folder of the stand-in's Ruby files.
        /// </summary>
        public static string ScriptFolder => Path.Combine(AppContext.BaseDirectory, "sketchup");

        /// <summary>
        /// Boots Ruby on the calling thread, which must be the only thread that ever calls Ruby,
        /// and loads the SketchUp stand-in.
        /// </summary>
        public static void Boot()
        {
            // Ruby's own SIGSEGV and SIGBUS handlers would turn .NET's NullReferenceException
            // into a Ruby crash, so the process's handlers are put back after start-up.
            var segv = Marshal.AllocHGlobal(512);
            var bus = Marshal.AllocHGlobal(512);
            sigaction(SIGSEGV, IntPtr.Zero, segv);
            sigaction(SIGBUS, IntPtr.Zero, bus);
            ruby_init();
            string[] args = ["ruby", "--disable-gems", "-e", ""];
            var argv = Array.ConvertAll(args, Marshal.StringToHGlobalAnsi);
            ruby_options(argv.Length, argv);
            sigaction(SIGSEGV, segv, IntPtr.Zero);
            sigaction(SIGBUS, bus, IntPtr.Zero);
            Load("sketchup.rb");
        }

        /// <summary>
        /// Loads one of the stand-in's Ruby files, e.g. the other plug-in's common.rb.
        /// </summary>
        public static void Load(string file)
        {
            var path = Path.Combine(ScriptFolder, file).Replace("'", "\\'");
            rb_eval_string_protect($"begin; load '{path}'; rescue Exception => e; warn e.full_message; raise; end", out var state);
            if (state != 0)
                throw new InvalidOperationException($"Loading {file} failed");
        }

        [DllImport("libc")] private static extern int sigaction(int signal, IntPtr action, IntPtr oldAction);
        [DllImport(Ruby)] private static extern void ruby_init();
        [DllImport(Ruby)] private static extern IntPtr ruby_options(int argc, IntPtr[] argv);
        [DllImport(Ruby)] private static extern IntPtr rb_eval_string_protect([MarshalAs(UnmanagedType.LPUTF8Str)] string code, out int state);
    }
}
