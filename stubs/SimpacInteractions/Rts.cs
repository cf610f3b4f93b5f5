// Stand-in for the RTS part of the controller maker's library: parses the commands
// `READ name` and `WRITE name value` and answers them from the device folder's `variables` file
// (see SimpacInteractions.cs). A read answers the stored text; a write stores the value as sent,
// quotes of a string included. The device holds no logic of its own.
using System;
using System.Globalization;
using System.IO;
using ObriRa.DALNOLOR.Simpati.Driver.C3K;
using StandIn;

namespace ObriRa.DALNOLOR.Lib.SimpacInteractions.Rts
{
    public enum HmiResponseType
    {
        Ok,
        ErrorNotConnected,
        ErrorSyntax,
        ErrorUnknownVariable,
        ErrorArray,
        ErrorBecauseLocked
    }

    public enum HmiVariableTypeName
    {
        Bool,
        Dint,
        Dword,
        Real,
        String
    }

    public class Rts
    {
        private string _device;

        public bool IsConnected => _device != null && Directory.Exists(_device);

        private KeyValueFile Variables => KeyValueFile.Of(Path.Combine(_device, "variables"));

        internal void Connect(string device)
        {
            _device = device;
        }

        internal void Disconnect()
        {
            _device = null;
        }

        public Return<string> SendCommand(string command)
        {
            var result = SendCommand(command, out var response);
            return new Return<string>(result.Successful, result.Message, response);
        }

        public Return<HmiResponseType> SendCommand(string command, out string response)
        {
            response = string.Empty;
            if (!IsConnected) return Answer(command, HmiResponseType.ErrorNotConnected);

            var parts = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var verb = parts.Length > 0 ? parts[0].ToUpperInvariant() : string.Empty;
            if (verb == "READ" && parts.Length == 2)
            {
                var value = Variables[parts[1]];
                if (value == null) return Answer(command, Unknown(parts[1]));
                response = value;
                return Answer(command, HmiResponseType.Ok);
            }
            if (verb == "WRITE" && parts.Length == 3)
            {
                Variables[parts[1]] = parts[2].Trim();
                response = parts[2].Trim();
                return Answer(command, HmiResponseType.Ok);
            }
            return Answer(command, HmiResponseType.ErrorSyntax);
        }

        public Return<HmiResponseType> ReadHmiType(string name, out HmiVariableTypeName type)
        {
            type = HmiVariableTypeName.String;
            var result = SendCommand("READ " + name, out var value);
            if (!result.Successful) return result;

            if (value == "TRUE" || value == "FALSE") type = HmiVariableTypeName.Bool;
            else if (value.StartsWith("16#")) type = HmiVariableTypeName.Dword;
            else if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _)) type = HmiVariableTypeName.Dint;
            else if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _)) type = HmiVariableTypeName.Real;
            return result;
        }

        /// <summary>A name with an index that the device does not hold is an array error.</summary>
        private static HmiResponseType Unknown(string name)
        {
            return name.Contains("[") ? HmiResponseType.ErrorArray : HmiResponseType.ErrorUnknownVariable;
        }

        private static Return<HmiResponseType> Answer(string command, HmiResponseType response)
        {
            return new Return<HmiResponseType>(response == HmiResponseType.Ok, command + ": " + response, response);
        }
    }
}
