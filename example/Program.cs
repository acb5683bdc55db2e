// The example host: does the host's part for the core dump plug-in on a described project (see
// stubs/) and runs a script of batch commands and host lines, from a file or stdin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.StandIn;

namespace PELTELOR.ElreVia.Example
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Example PROJECTFILE [SCRIPT]");
                return 2;
            }
            Host host = Host.Start(args[0]);
            // The plug-in assembly must lie next to the executable. It is loaded before any script
            // line is read, so its commands are registered when the first line is matched.
            LoadPlugIn(host, Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PELTELOR.ElreVia.CoreDump.dll")));

            // ReadLine gives null at end of file or at end of standard input, and that ends the
            // loop.
            TextReader script = args.Length > 1 ? File.OpenText(args[1]) : Console.In;
            string line;
            while ((line = script.ReadLine()) != null)
            {
                // Blanks and tabs separate words and runs of them collapse. So an empty or blank
                // line, or a line whose first word starts with #, is skipped without being echoed.
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line.Trim());
                // An error in one line is printed and the script goes on with the next line. A
                // missing argument, for example, throws IndexOutOfRangeException on words[1].
                try
                {
                    Run(host, words);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.GetType().Name + ": " + ex.Message);
                }
            }
            return 0;
        }

        /// <summary>
        /// Creates the plug-in's [TypeGuid] classes, registers its commands and archive categories
        /// and initializes its system instances.
        /// </summary>
        static void LoadPlugIn(Host host, Assembly plugIn)
        {
            List<ISystemInstanceRequiresInitialization> systemInstances = new List<ISystemInstanceRequiresInitialization>();
            // Only classes that carry TypeGuid themselves are created. The false argument ignores
            // the attribute when it sits only on a base class.
            foreach (Type type in plugIn.GetTypes().Where(t => t.IsDefined(typeof(TypeGuidAttribute), false)))
            {
                // The true argument allows a non-public parameterless constructor. One instance
                // may take several roles at once, for example both command and archive category.
                object instance = Activator.CreateInstance(type, true);
                if (instance is ICommand)
                    host.Engine.Commands.Add((ICommand)instance);
                if (instance is IProjectArchiveCategory)
                    host.Engine.ArchiveCategories.Add((IProjectArchiveCategory)instance);
                if (instance is ICommandCategory)
                    Console.WriteLine("command category: " + ((ICommandCategory)instance).Text);
                // An instance is collected for initialization only if it implements the interface
                // and also carries SystemInterface.
                if (instance is ISystemInstanceRequiresInitialization && type.IsDefined(typeof(SystemInterfaceAttribute), false))
                    systemInstances.Add((ISystemInstanceRequiresInitialization)instance);
            }
            // Initialization waits until every class has been created and registered, so an
            // instance may rely on the others existing.
            systemInstances.ForEach(s => s.OnAllSystemInstancesAvailable());
        }

        static void Run(Host host, string[] words)
        {
            // The application is looked up for every line before the switch, including host lines
            // that never use it.
            IOnlineApplication application = host.Online.GetApplication(host.Plant.AppGuid);
            // Host lines are matched before plug-in commands. A batch command whose first word is
            // one of these names can therefore never be reached.
            switch (words[0])
            {
                case "login": host.Login(); return;
                case "logout": host.Logout(); return;
                case "update": host.UpdateDevice(); return;
                // The result name is parsed ignoring case, so 'answer yes' enqueues
                // PromptResult.Yes. An unknown name throws, and Main reports the error.
                case "answer": host.Messages.Answers.Enqueue((PromptResult)Enum.Parse(typeof(PromptResult), words[1], true)); return;
                case "watch": Console.WriteLine(words[1] + " = " + Format(host, words[1], host.Watch(words[1]))); return;
                case "write": host.Write(words[1], words[2]); Console.WriteLine("written " + words[1]); return;
                case "callstack": PrintCallStack(host, application); return;
                // The arguments are area, offset and size, given in decimal. The application must
                // implement IOnlineApplication11, or the cast throws.
                case "memory": PrintMemory(host, (IOnlineApplication11)application, int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3])); return;
            }

            // The first registered command whose batch words equal the line's leading words wins.
            // For example, with batch words {"dump", "save"}, the line 'dump save a.dmp' runs it
            // with the single argument a.dmp. A line with fewer words yields a shorter Take and
            // does not match.
            ICommand command = host.Engine.Commands.FirstOrDefault(c => c.BatchCommand.SequenceEqual(words.Take(c.BatchCommand.Length)));
            if (command == null)
                Console.WriteLine("unknown command");
            else if (!command.Enabled)
                Console.WriteLine("not enabled: " + string.Join(" ", command.BatchCommand));
            else
            {
                command.ExecuteBatch(words.Skip(command.BatchCommand.Length).ToArray());
                Console.WriteLine("done: " + string.Join(" ", command.BatchCommand));
            }
        }

        static string Format(Host host, string stName, object value)
        {
            if (value == null)
                return "<no value>";
            if (value is VarRefState)
                return "<" + value + ">";
            // The value is shown in hex only when the variable's type class is Pointer, so 4096
            // prints as 0x1000. Any other value uses its ToString.
            bool bPointer = ((IAddressInfo3)host.Plant.Variable(stName).AddressInfo).Type.Class == TypeClass.Pointer;
            return bPointer ? string.Format("0x{0:X}", value) : value.ToString();
        }

        static void PrintCallStack(Host host, IOnlineApplication application)
        {
            // Each entry is cast to ICallStackEntry2 by the loop. The POU name is resolved through
            // its signature id, and '?' is printed when the entry has no location information, as
            // in a dump loaded without language model utilities.
            foreach (ICallStackEntry2 entry in application.CallStack)
            {
                ICompiledPOU pou = entry.LocationInformation?.CompiledPOU;
                Console.WriteLine("  {0} at {1}:0x{2:X}, stack pointer 0x{3:X}", pou != null ? host.Plant.GetSignatureById(pou.SignatureId).Name : "?",
                    entry.LocationPOU.Area, entry.LocationPOU.Offset, entry.StackPointer);
            }
            IDataLocation position = application.CurrentPosition;
            Console.WriteLine("current position: " + (position != null ? string.Format("{0}:0x{1:X}", position.Area, position.Offset) : "none"));
            Console.WriteLine("instance path: " + application.CurrentInstancePath);
        }

        static void PrintMemory(Host host, IOnlineApplication11 application, int nArea, int nOffset, int nSize)
        {
            int nRead;
            ulong start = application.GetAreaStartAddress(host.Plant.PointerSize, nArea);
            byte[] data = application.ReadFromArea(host.Plant.PointerSize, nArea, nOffset, nSize, out nRead);
            // Only the nRead bytes actually read are printed, which may be fewer than nSize.
            // BitConverter's dashes are replaced by blanks, so the bytes appear as 0A FF.
            Console.WriteLine("area {0} at 0x{1:X}, {2} bytes from offset {3}: {4}", nArea, start, nRead, nOffset, BitConverter.ToString(data, 0, nRead).Replace('-', ' '));
        }
    }
}
