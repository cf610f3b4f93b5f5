/*
 * Builds, for each of seven object groups (CV, SV, MV, CT, DO, DI, MC), a table that maps a
 * 1-based position to a 1-based HMI index. The constructor first fills every table with the plain
 * mapping n to n. It then reads HMI.Version over the given connection and, from version 2 on,
 * polls each index's Status and moves the indices whose status has bit value 2 set to the front of
 * the table. The number of such indices becomes the group's count. All later reads go through the
 * getters, and the connection is used only inside the constructor.
 */
using System;
using ObriRa.DALNOLOR.Lib.SimpacInteractions;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    internal class HmiSorter
    {
        #region Constructor

        /// <summary>
        /// Each max value sets a table length and the highest index polled. Zero gives an empty
        /// table whose lookups always return 0, and a negative value makes the array allocation
        /// throw before any command is sent.
        /// </summary>
        public HmiSorter(SimpacInteractions simPacInteraction, int maxIndexCv, int maxIndexSv, int maxIndexMv, int maxIndexCt, int maxIndexDo, int maxIndexDi, int maxIndexMc)
        {
            _numCvMax = maxIndexCv;
            _numSvMax = maxIndexSv;
            _numMvMax = maxIndexMv;
            _numCtMax = maxIndexCt;
            _numDoMax = maxIndexDo;
            _numDiMax = maxIndexDi;
            _numMcMax = maxIndexMc;

            _numCv = 0;
            _numSv = 0;
            _numMv = 0;
            _numCt = 0;
            _numDo = 0;
            _numDi = 0;
            _numMc = 0;

            // The tables are filled n to n before the version check, so when the check returns
            // early every lookup in 1..max still yields its own number and every count stays 0.
            _hmiIndexCv = new int[_numCvMax];
            for (var i = 0; i < maxIndexCv; i++)
                _hmiIndexCv[i] = i + 1;
            _hmiIndexSv = new int[_numSvMax];
            for (var i = 0; i < maxIndexSv; i++)
                _hmiIndexSv[i] = i + 1;
            _hmiIndexMv = new int[_numMvMax];
            for (var i = 0; i < maxIndexMv; i++)
                _hmiIndexMv[i] = i + 1;
            _hmiIndexCt = new int[_numCtMax];
            for (var i = 0; i < maxIndexCt; i++)
                _hmiIndexCt[i] = i + 1;
            _hmiIndexDo = new int[_numDoMax];
            for (var i = 0; i < maxIndexDo; i++)
                _hmiIndexDo[i] = i + 1;
            _hmiIndexDi = new int[_numDiMax];
            for (var i = 0; i < maxIndexDi; i++)
                _hmiIndexDi[i] = i + 1;
            _hmiIndexMc = new int[_numMcMax];
            for (var i = 0; i < maxIndexMc; i++)
                _hmiIndexMc[i] = i + 1;

            // Any failure during status polling is rethrown as a plain Exception that keeps only
            // the message, prefixed with "Start-HMISorter: ".
            try
            {
                // A failed or unreadable version read is not treated as an error here: the
                // constructor just returns with the n to n tables.
                try
                {
                    var version = simPacInteraction.Rts.SendCommand("READ HMI.Version");
                    // Data "1" ends the constructor, "2" or higher starts the scan, and
                    // non-numeric data throws inside this try and also ends it.
                    if (!version.Successful || Convert.ToUInt16(version.Data) < 2)
                        return;
                }
                catch (Exception)
                {
                    return;
                }

                // Example with maxIndexCv = 4 and the bit set only for 2 and 4: the table
                // [1,2,3,4] becomes [2,4,3,4] and _numCv becomes 2, so positions past the count
                // keep their earlier values.
                var index = 0;

                for (var i = 0; i < maxIndexCv; i++)
                {
                    var status = simPacInteraction.Rts.SendCommand(string.Format("READ HMI.CV[{0}].Status", (i + 1)));
                    uint uiStatus;
                    // The && order means the data is parsed only after a successful reply, and an
                    // index whose reply fails or cannot be parsed is skipped.
                    if (status.Successful && ConvertToUiValue(status.Data, out uiStatus) &&
                        ((uiStatus & 2) > 0))
                    {
                        _hmiIndexCv[index] = i + 1;
                        index++;
                    }
                }
                // _numCv counts only the indices that passed the status test, never more than
                // maxIndexCv.
                _numCv = index;

                // The same poll-and-compact steps repeat for SV, MV, CT, DO, DI and MC, each
                // starting again with index at 0 and writing into its own table.
                index = 0;
                for (var i = 0; i < maxIndexSv; i++)
                {
                    var status = simPacInteraction.Rts.SendCommand(string.Format("READ HMI.SV[{0}].Status", (i + 1)));
                    uint uiStatus;
                    if (status.Successful && ConvertToUiValue(status.Data, out uiStatus) &&
                        ((uiStatus & 2) > 0))
                    {
                        _hmiIndexSv[index] = i + 1;
                        index++;
                    }
                }
                _numSv = index;

                index = 0;
                for (var i = 0; i < maxIndexMv; i++)
                {
                    var status = simPacInteraction.Rts.SendCommand(string.Format("READ HMI.MV[{0}].Status", (i + 1)));
                    uint uiStatus;
                    if (status.Successful && ConvertToUiValue(status.Data, out uiStatus) &&
                        ((uiStatus & 2) > 0))
                    {
                        _hmiIndexMv[index] = i + 1;
                        index++;
                    }
                }
                _numMv = index;

                index = 0;
                for (var i = 0; i < maxIndexCt; i++)
                {
                    var status = simPacInteraction.Rts.SendCommand(string.Format("READ HMI.CT[{0}].Status", (i + 1)));
                    uint uiStatus;
                    if (status.Successful && ConvertToUiValue(status.Data, out uiStatus) &&
                        ((uiStatus & 2) > 0))
                    {
                        _hmiIndexCt[index] = i + 1;
                        index++;
                    }
                }
                _numCt = index;

                index = 0;
                for (var i = 0; i < maxIndexDo; i++)
                {
                    var status = simPacInteraction.Rts.SendCommand(string.Format("READ HMI.DO[{0}].Status", (i + 1)));
                    uint uiStatus;
                    if (status.Successful && ConvertToUiValue(status.Data, out uiStatus) &&
                        ((uiStatus & 2) > 0))
                    {
                        _hmiIndexDo[index] = i + 1;
                        index++;
                    }
                }
                _numDo = index;

                index = 0;
                for (var i = 0; i < maxIndexDi; i++)
                {
                    var status = simPacInteraction.Rts.SendCommand(string.Format("READ HMI.DI[{0}].Status", (i + 1)));
                    uint uiStatus;
                    if (status.Successful && ConvertToUiValue(status.Data, out uiStatus) &&
                        ((uiStatus & 2) > 0))
                    {
                        _hmiIndexDi[index] = i + 1;
                        index++;
                    }
                }
                _numDi = index;

                index = 0;
                for (var i = 0; i < maxIndexMc; i++)
                {
                    var status = simPacInteraction.Rts.SendCommand(string.Format("READ HMI.MC[{0}].Status", (i + 1)));
                    uint uiStatus;
                    if (status.Successful && ConvertToUiValue(status.Data, out uiStatus) &&
                        ((uiStatus & 2) > 0))
                    {
                        _hmiIndexMc[index] = i + 1;
                        index++;
                    }
                }
                // _numMc is the last count, set only if no poll before it threw.
                _numMc = index;
            }
            catch (Exception x)
            {
                throw new Exception("Start-HMISorter: " + x.Message);
            }
        }

        #endregion

        #region Private Member Functions

        /// <summary>
        /// Returns true and the parsed value only for an 11-character reply, reading its last 8
        /// characters as hexadecimal; in every other case uiValue is 0 and the result is false.
        /// </summary>
        private bool ConvertToUiValue(string input, out uint uiValue)
        {
            uiValue = 0;
            // A null input throws here, outside the inner try, and reaches the constructor's
            // wrapping catch.
            if (input.Length == 11)
            {
                try
                {
                    // Eight hex digits always fit in a uint, so only characters that are not valid
                    // hexadecimal make this throw, which gives false.
                    uiValue = Convert.ToUInt32(input.Substring(3, 8), 16);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        #endregion

        #region Public Member Functions

        /// <summary>
        /// These counts are 0 when the version check ended the constructor early.
        /// </summary>
        public int GetNumCv() { return _numCv; }
        public int GetNumSv() { return _numSv; }
        public int GetNumMv() { return _numMv; }
        public int GetNumCt() { return _numCt; }
        public int GetNumDo() { return _numDo; }
        public int GetNumDi() { return _numDi; }
        public int GetNumMc() { return _numMc; }

        /// <summary>
        /// The maxima are the constructor arguments unchanged.
        /// </summary>
        public int GetNumCvMax() { return _numCvMax; }
        public int GetNumSvMax() { return _numSvMax; }
        public int GetNumMvMax() { return _numMvMax; }
        public int GetNumCtMax() { return _numCtMax; }
        public int GetNumDoMax() { return _numDoMax; }
        public int GetNumDiMax() { return _numDiMax; }
        public int GetNumMcMax() { return _numMcMax; }

        /// <summary>
        /// The range check uses the maximum, not the count, so a position between count+1 and max
        /// still returns the value left there; 0 or a position above max returns 0.
        /// </summary>
        public int GetCvIndex(int simpatiIndex)
        {
            return (simpatiIndex > 0 && simpatiIndex <= _numCvMax) ? _hmiIndexCv[simpatiIndex - 1] : 0;
        }

        public int GetSvIndex(int simpatiIndex)
        {
            return (simpatiIndex > 0 && simpatiIndex <= _numSvMax) ? _hmiIndexSv[simpatiIndex - 1] : 0;
        }

        public int GetMvIndex(int simpatiIndex)
        {
            return (simpatiIndex > 0 && simpatiIndex <= _numMvMax) ? _hmiIndexMv[simpatiIndex - 1] : 0;
        }

        public int GetCtIndex(int simpatiIndex)
        {
            return (simpatiIndex > 0 && simpatiIndex <= _numCtMax) ? _hmiIndexCt[simpatiIndex - 1] : 0;
        }

        public int GetDoIndex(int simpatiIndex)
        {
            return (simpatiIndex > 0 && simpatiIndex <= _numDoMax) ? _hmiIndexDo[simpatiIndex - 1] : 0;
        }

        public int GetDiIndex(int simpatiIndex)
        {
            return (simpatiIndex > 0 && simpatiIndex <= _numDiMax) ? _hmiIndexDi[simpatiIndex - 1] : 0;
        }

        public int GetMcIndex(int simpatiIndex)
        {
            return (simpatiIndex > 0 && simpatiIndex <= _numMcMax) ? _hmiIndexMc[simpatiIndex - 1] : 0;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// All fields are readonly and set only in the constructor, so the tables never change
        /// after the scan.
        /// </summary>
        private readonly int _numCv;
        private readonly int _numCvMax;
        private readonly int[] _hmiIndexCv;

        private readonly int _numSv;
        private readonly int _numSvMax;
        private readonly int[] _hmiIndexSv;

        private readonly int _numMv;
        private readonly int _numMvMax;
        private readonly int[] _hmiIndexMv;

        private readonly int _numCt;
        private readonly int _numCtMax;
        private readonly int[] _hmiIndexCt;

        private readonly int _numDo;
        private readonly int _numDoMax;
        private readonly int[] _hmiIndexDo;

        private readonly int _numDi;
        private readonly int _numDiMax;
        private readonly int[] _hmiIndexDi;

        private readonly int _numMc;
        private readonly int _numMcMax;
        private readonly int[] _hmiIndexMc;

        #endregion
    }
}
