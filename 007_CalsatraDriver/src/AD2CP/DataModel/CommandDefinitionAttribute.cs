using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Names the BBP command a configuration class is read and written with, and how GET/SET are formed from it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class CommandDefinitionAttribute : Attribute
    {
        /// <summary>
        /// The name is stored unchecked. With a null name, Prefix syntax would give just "GET" or
        /// "SET", because C# concatenation treats null as empty.
        /// </summary>
        public CommandDefinitionAttribute(string commandName, CommandSyntaxType syntax)
        {
            CommandName = commandName;
            Syntax = syntax;
        }

        /// <summary>
        /// Base command name (e.g. "PLAN", "BOARDSENS", "ID").
        /// </summary>
        public string CommandName { get; private set; }

        public CommandSyntaxType Syntax { get; private set; }

        /// <summary>
        /// Command to read the values: GETxxx (prefix), xxxGET (postfix), else the name itself.
        /// </summary>
        public string GetCommand
        {
            get
            {
                // For example, PLAN with Prefix gives GETPLAN, BOARDSENS with Postfix gives
                // BOARDSENSGET, and ID with GetOnly stays ID.
                switch (Syntax)
                {
                    case CommandSyntaxType.Prefix:
                        return "GET" + CommandName;
                    case CommandSyntaxType.Postfix:
                        return CommandName + "GET";
                    default:
                        return CommandName;
                }
            }
        }

        /// <summary>
        /// Command to write the values: SETxxx (prefix), xxxSET (postfix), else the name itself.
        /// </summary>
        public string SetCommand
        {
            get
            {
                // Any syntax other than Prefix or Postfix falls to the default and returns the
                // bare name, for example WBSN with SetOnly; GetOnly and SetOnly are both included.
                switch (Syntax)
                {
                    case CommandSyntaxType.Prefix:
                        return "SET" + CommandName;
                    case CommandSyntaxType.Postfix:
                        return CommandName + "SET";
                    default:
                        return CommandName;
                }
            }
        }
    }
}
