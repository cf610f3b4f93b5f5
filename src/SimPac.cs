/*
 * Constants for talking to the chamber: bit values for start mode, write-access sources, program
 * control and program status, plus a plain list of program types. Each bit value is a distinct
 * power of two, so it can be tested with a bitwise AND.
 */
namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    internal class SimPac
    {
        public enum ChbMode_StartMode
        {
            Started = 0x0001
        }

        /// <summary>
        /// Bits 0x0040 and 0x0080 have no name here.
        /// </summary>
        public enum ChbMode_EnWriteAcs
        {
            PLC = 0x0001,
            ControlPad = 0x0002,
            WebServer = 0x0004,
            Extern = 0x0008,
            SimControll = 0x0010,
            TouchPanel = 0x0020,
            SimProgSymbol = 0x0100
        }

        public enum Prog_Control
        {
            Start = 0x0001,
            Pause = 0x0002,
            Continue = 0x0004,
            StopAndReset = 0x0008,
            StartNoResetDo = 0x0010,
            EndNoResetDo = 0x0020,
            ForwardSpToAv = 0x0040,
            RefreshProgName = 0x0080,
            SimControlPause = 0x0100,
            EnableCopyProgToFixProgPlace = 0x0200,
            PauseManMode = 0x0400
        }

        public enum Prog_Status
        {
            Running = 0x0001,
            Pausing = 0x0002,
            Waiting = 0x0004,
            Finished = 0x0008,
            WaitingDelayedStart = 0x0010,
            Hold = 0x0020
        }

        /// <summary>
        /// These members take the implicit values 0 to 3 in declaration order and are not bits.
        /// </summary>
        public enum AutoProgTypes
        {
            NoProgramExist,
            TextNormal,
            BinarySymbolic,
            SpecialExtensions
        }
    }
}
