/*
 * Turns a failed device command string into a CommandException whose message is the topic, a colon
 * and a text picked by the command's first word. The first space-separated token chooses a write,
 * read or generic text, and the second token fills in the variable name.
 */
using ObriRa.DALNOLOR.Simpati.Driver.C3K.Properties;
using System;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    class CommandExceptionFactory
    {
        /// <summary>
        /// create an exception with a message related to the given topic, cammand and variable
        /// </summary>
        internal Exception CreateException(string command, string topic)
        {
            string commandType = null;
            string variableName = null;

            // For example, "write Speed 5" splits into three tokens, giving the type WRITE and the
            // variable Speed; tokens past the second are ignored.
            string[] commandItems = command.Split(' ');

            if (commandItems.Length != 0)
            {
                commandType = commandItems[0].ToUpperInvariant();
            }

            if (commandItems.Length > 1)
            {
                variableName = commandItems[1];
            }

            return new CommandException(GetMessage(topic, commandType, variableName));
        }

        private string GetMessage(string topic, string commandType, string variableName)
        {
            // A command with fewer than two tokens gets the generic text, and the null variable
            // name is formatted as empty.
            if ((commandType == null) || (variableName == null))
            {
                return topic + Resources.Colon + string.Format(Resources.MSG_CannotExecuteDeviceCommand, variableName);
            }

            if (commandType == @"WRITE")
            {
                return topic + Resources.Colon + string.Format(Resources.MSG_CannotWriteDeviceVariable, variableName);
            }
            else if (commandType == "READ")
            {
                return topic + Resources.Colon + string.Format(Resources.MSG_CannotReadDeviceVariable, variableName);
            }

            return topic + Resources.Colon + string.Format(Resources.MSG_CannotExecuteDeviceCommand, variableName);
        }
    }
}
