/*
 * Builds, parses and classifies instrument file names of the fixed form S, six-digit serial
 * number, one season letter, three-digit file counter, underscore, user text, extension, for
 * example S001234A005_test.ad2cp. Field positions come from FileNamePart constants and the offset
 * of the user text, and every reader uses them with Substring or Remove and Insert. Most
 * classifiers first check the pattern regex and then the extension, while the parts without an
 * extension are checked against a second regex. Generation formats the serial number and counter
 * with zero padding and keeps only the last three digits of the counter.
 */
namespace Calsatra.SeaConfig.Core.Misc
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    public static class FileNameHelper
    {
        public const int FILENAME_MAX_LENGTH = 30;
        private static readonly string FileSign = "S";
        private static readonly FileNamePart SN = new FileNamePart(1, 6);
        private static readonly FileNamePart FC = new FileNamePart(8, 3);
        private static readonly FileNamePart Token = new FileNamePart(7, 1);
        private static readonly int UserSpecifiedPos = 12;
        private static readonly string Splitter_PreDefine_UserPart = "_";
        /// <summary>
        /// For the fixed parts this gives 1 + 6 + 3 + 1 + 1 + 1 + 6 = 19, where 6 is the length of
        /// the longest extension, "deploy".
        /// </summary>
        public static readonly int LengthWithoutUserSpecifiedPart = FileSign.Length + SN.Len + FC.Len + Token.Len + Splitter_PreDefine_UserPart.Length + 1 + Math.Max(Math.Max(DataFileExt.Length, ConfigFileExt.Length), DeployFileExt.Length); // 1 is dot + max file name length (part after '.')
        private const string DataFileExt = "ad2cp";
        private const string ConfigFileExt = "cfg";
        private const string DeployFileExt = "deploy";

        public static SignatureFileName[] GetDataFileName(string userSpecified, int serialNumber, int dataFileNumber, int plans = 1)
        {
            var names = new SignatureFileName[plans];
            for(int i = 0; i < plans; i++)
            {
                names[i] = new SignatureFileName();
            }

            char ch = 'A';
            // Only the last three digits fit in the name, so 1005 becomes 5 and is written as
            // "005".
            var dfn = dataFileNumber % 1000;

            foreach(var name in names)
            {
                // With user text "test", serial 1234 and file number 5 this yields
                // S001234A005_test.ad2cp, and the next line gives the same name ending in .cfg.
                name.DataName = string.Format("{0}{1:000000}{2}{3:000}{4}{5}.{6}", FileSign, serialNumber, ch, dfn, Splitter_PreDefine_UserPart, userSpecified, DataFileExt);
                name.CFGName = string.Format("{0}{1:000000}{2}{3:000}{4}{5}.{6}", FileSign, serialNumber, ch, dfn, Splitter_PreDefine_UserPart, userSpecified, ConfigFileExt);
            }

            return names;
        }

        public static bool MatchFileNamePattern(string fileName)
        {
            // The user text allows 0 to 16 letters, digits or underscores, and (?i) makes only the
            // extension case-insensitive; Match searches anywhere in the input, since the pattern
            // has no anchors.
            var regex = new Regex("S\\d{6}[A-Z]\\d{3}_([a-zA-Z0-9_]){0,16}\\.(?i)(ad2cp|cfg|deploy)");
            return regex.Match(fileName).Success;
        }

        public static bool MatchFileNamePatternWithoutExt(string fileNameWithoutExt)
        {
            var regex = new Regex("S\\d{6}[A-Z]\\d{3}_([a-zA-Z0-9_]){0,16}");
            return regex.Match(fileNameWithoutExt).Success;
        }

        public static bool HasOnlyLettersOrDigits(string partOfFileName)
        {
            return partOfFileName.All(c => char.IsLetterOrDigit(c) || c.Equals('_'));
        }

        public static int GetFC(string fileName)
        {
            // Reads the three counter digits at index 8, so S001234A005_test.ad2cp gives 5; a name
            // that is too short throws from Substring or Parse.
            return int.Parse(fileName.Substring(FC.Pos, FC.Len));
        }

        public static bool IsDataFile(string fileName)
        {
            if(MatchFileNamePattern(fileName))
            {
                if(Path.GetExtension(fileName).ToLower() == ".ad2cp")
                {
                    return true;
                }
            }

            return false;
        }

        public static string DataFileBaseName(List<string> dataFiles)
        {
            // Shortens the first name to the prefix it shares with each later name, so
            // S001234A001_x.ad2cp and S001234A002_x.ad2cp give S001234A00; an empty list returns
            // null.
            string baseName = dataFiles.FirstOrDefault();
            if(baseName != null)
            {
                foreach(var dataFile in dataFiles)
                {
                    baseName = string.Join("", baseName.TakeWhile((ch, i) => i < dataFile.Length && dataFile[i] == ch));
                }
            }

            return baseName;
        }

        public static bool IsConfigFile(string fileName)
        {
            if(MatchFileNamePattern(fileName))
            {
                if(Path.GetExtension(fileName).ToLower() == ".cfg")
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsAveragedFile(string fileName)
        {
            if(MatchFileNamePattern(fileName))
            {
                if(Path.GetExtension(fileName).ToLower() == ".ad2cp")
                {
                    // An averaged file is a data file whose name ends in "_avgd" just before the
                    // extension.
                    if(Path.GetFileName(fileName).ToLower().Contains("_avgd."))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool IsDeployFile(string fileName)
        {
            if(MatchFileNamePattern(fileName))
            {
                if(Path.GetExtension(fileName).ToLower() == ".deploy")
                {
                    return true;
                }
            }

            return false;
        }

        public static char GetSeasonToken(string fileName)
        {
            if(MatchFileNamePatternWithoutExt(fileName))
            {
                // The season letter sits at index 7, directly after the serial number.
                return (fileName.Substring(Token.Pos, Token.Len))[0];
            }

            throw new FormatException($"{fileName} is not valid season file name");
        }

        public static string SetSeasonToken(string fileName, char token)
        {
            if(MatchFileNamePatternWithoutExt(fileName))
            {
                return fileName.Remove(Token.Pos, Token.Len).Insert(Token.Pos, token.ToString());
            }

            throw new FormatException($"{fileName} is not valid season file name");
        }

        public static string GetFirstFileName(string fileName)
        {
            if(MatchFileNamePatternWithoutExt(fileName))
            {
                return fileName.Remove(Token.Pos, Token.Len).Insert(Token.Pos, "A");
            }

            throw new FormatException($"{fileName} is not valid season file name");
        }

        public static int GetConfigIndex(string fileName)
        {
            // Season letter A maps to configuration 0 and B maps to 1; any other letter throws.
            switch(GetSeasonToken(fileName))
            {
                case 'A':
                    return 0;
                case 'B':
                    return 1;
                default:
                    throw new FormatException($"{fileName} is not valid standard name");
            }
        }

        public static string GetUserSpecifiedPart(string fileName)
        {
            if(MatchFileNamePattern(fileName))
            {
                if(IsDataFile(fileName))
                {
                    // The user text starts at index 12 and stops before the dot and extension, so
                    // S001234A005_test.ad2cp (22 characters) gives length 22 - 12 - 5 - 1 = 4,
                    // which is "test"; a name that matches the pattern but is a deploy file falls
                    // through and throws.
                    return
                    fileName.Substring(UserSpecifiedPos,
                       fileName.Length - UserSpecifiedPos - DataFileExt.Length - 1);
                }

                if(IsConfigFile(fileName))
                {
                    return
                    fileName.Substring(UserSpecifiedPos,
                       fileName.Length - UserSpecifiedPos - ConfigFileExt.Length - 1);
                }
            }

            throw new FormatException();
        }

        public static string GetUserSpecifiedPartWithoutVerifyPattern(string fileName, bool dataFile)
        {
            // Skips the pattern check, so an input shorter than the offset plus the extension
            // makes Substring throw.
            if(dataFile)
            {
                return
               fileName.Substring(UserSpecifiedPos,
                  fileName.Length - UserSpecifiedPos - DataFileExt.Length - 1);
            }

            return
           fileName.Substring(UserSpecifiedPos,
              fileName.Length - UserSpecifiedPos - ConfigFileExt.Length - 1);
        }

        public static string GenerateDeploymentFileName(string userSpecified, int deployementCount, int SN, bool season = false)
        {
            // The counter in the name is one more than the deployment count, so a count of 0 gives
            // file number 001.
            int fn = deployementCount + 1;
            var names = GetDataFileName(userSpecified, SN, fn, 2);

            if(season == false)
            {
                return names[0].DataName;
            }

            return names[1].DataName;
        }

        public static string GenerateLogFilePath(string folder, string type, string name)
        {
            // The folder is joined with a backslash, and the timestamp is taken to the second, so
            // two logs of the same type and name created within one second get the same path.
            return $"{folder}\\{type}_{name}_{DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss")}.log";
        }
    }
}
