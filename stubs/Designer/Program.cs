// Stand-in for the report engine's designer program: it designs nothing. It says which report file it was
// asked to open, and with which environment, on its output and in crw32.log beside itself.
using System;
using System.Collections;
using System.IO;

class Program
{
    static void Main(string[] args)
    {
        StringWriter text = new StringWriter();
        text.WriteLine("crw32 opening: " + (args.Length > 0 && args[0].Length > 0 ? args[0] : "(new report)"));
        foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
        {
            text.WriteLine("env {0}={1}", variable.Key, variable.Value);
        }
        Console.Write(text);
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crw32.log"), text.ToString());
    }
}
