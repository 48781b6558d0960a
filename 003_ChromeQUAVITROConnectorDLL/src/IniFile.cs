/*
 * Offers an INI-style settings interface in which reads return the caller's default ("-1" unless
 * one is given) and writes change nothing. A private helper can create Config.ini holding only a
 * [GENERAL] header.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;

public class IniFile
{
    public static string LireIni(string strKey, string DefaultValue = "-1")
    {
        return DefaultValue;
    }

    /// <summary>
    /// Computed once, when the class is first used, as Config.ini in the folder of the entry
    /// executable.
    /// </summary>
    private static string strCheminConfigIni = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + System.IO.Path.DirectorySeparatorChar + "Config.ini";



    private static void ConstruireFichierIni()
    {
        try
        {
            StringBuilder Output = new StringBuilder();
            Output.AppendLine("[GENERAL]");

            File.WriteAllText(strCheminConfigIni, Output.ToString());
        }
        catch (Exception ex)
        {
            Console.WriteLine("Erreur lors de l'écriture du fichier Config.ini : " + ex.Message + ex.StackTrace);
        }
    }

    public static void EcrireIni(string strKey, string strValue)
    {
    }

}
