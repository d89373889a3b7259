// The phone's stand-in: the console that starts RenneRio on the stand-in phone and reads commands from standard input.
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        /// <summary>A phone that runs RenneRio: sets Constants.MasterApiAddress (when master is given) and the options.</summary>
        public static Phone CreatePhone(string master = null, string os = "Android", string dataFolder = null, TextWriter output = null)
        {
            if (master != null) RenneRio.Constants.MasterApiAddress = master;
            return new Phone(new PhoneOptions { Os = os, DataFolder = dataFolder, Output = output, App = () => new RenneRio.App() });
        }

        public static int Main(string[] args)
        {
            string master = null, os = "Android";
            string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenneRio");
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--master": master = value; i++; break;
                    case "--os" when value == "Android" || value == "iOS": os = value; i++; break;
                    case "--data": data = Path.GetFullPath(value ?? "."); i++; break;
                    default:
                        Console.Error.WriteLine("usage: Host [--master URL] [--os Android|iOS] [--data DIR]");
                        return 2;
                }
            }
            Directory.CreateDirectory(data);
            using var phone = CreatePhone(master, os, data, Console.Out);
            phone.Start();
            string line;
            while (!phone.HasQuit && (line = Console.ReadLine()) != null)
                phone.Run(line);
            return 0;
        }
    }
}
