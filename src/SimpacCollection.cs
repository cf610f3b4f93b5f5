using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ObriRa.DALNOLOR.Simpati.Driver.C3K.Properties;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    internal class SimPacCollection
    {
        /// <summary>
        /// The list is keyed by Simpati index, so the address file is written in ascending index
        /// order. A duplicate index throws on Add.
        /// </summary>
        private readonly SortedList<ushort, SimpatiChamber> _chamberList;
        private readonly bool _ignoreSerial;
        private readonly bool _ignoreNumberOfProfilesAndMessages;
        private readonly bool _setSerialToChamberName;
        /// <summary>
        /// Dateiname der Addressliste
        /// </summary>
        private readonly string _addressListFileName;

        /// <summary>
        /// Erstellt eine leere Simpac-Sammlung zur angegebenen Addressliste
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="ignoreSerial"></param>
        /// <param name="ignoreNumberOfProfilesAndMessages"></param>
        /// <param name="setSerialToChamberName"></param>
        public SimPacCollection(string fileName, bool ignoreSerial, bool ignoreNumberOfProfilesAndMessages, bool setSerialToChamberName)
        {
            _chamberList = new SortedList<ushort, SimpatiChamber>();
            _addressListFileName = fileName;
            _ignoreSerial = ignoreSerial;
            _ignoreNumberOfProfilesAndMessages = ignoreNumberOfProfilesAndMessages;
            _setSerialToChamberName = setSerialToChamberName;
        }
        #region Constructor

        /// <summary>
        /// Erstellt eine leere Simpac-Sammlung zur angegebenen Addressliste
        /// </summary>
        public SimPacCollection(string fileName)
        {
            _chamberList = new SortedList<ushort, SimpatiChamber>();
            _addressListFileName = fileName;
        }

        #endregion

        #region Public Member Functions
        /// <summary>
        /// Methode prüft anhand der IP Adresse ob ein Simpac bereits in den CP2 ist
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public bool IsIpAddressExists(string ipAddress)
        {
            // These checks use ordinal string equality, so the comparison is exact and
            // case-sensitive.
            return _chamberList.Any(keyValuePair => keyValuePair.Value.IpAddressOrHostname == ipAddress);
        }

        /// <summary>
        /// Methode prüft anhand der Seriennummer ob ein Simpac bereits in den CP2 ist
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>

        public bool IsSerialNumberExists(string serialNumber)
        {
            return _chamberList.Any(keyValuePair => keyValuePair.Value.SerialNumberSimpati == serialNumber);
        }
        /// <summary>
        /// Methode prüft anhand des Simpatiindex ob ein Simpac bereits in der Addresslist ist
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool IsSimpatiIndexExists(ushort index)
        {
            return _chamberList.ContainsKey(index);
        }

        /// <summary>
        /// entfernt einen Eintrag vom Simpac mit der jeweiligen IP Adresse falls vorhanden
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public bool RemoveEntryWithIpAddress(string ipAddress)
        {
            // Only the first match is removed. The loop returns at once, which also avoids
            // changing the list while enumerating it. Returns true when nothing matched.
            foreach (var item in _chamberList.Where(keyValuePair => keyValuePair.Value.IpAddressOrHostname == ipAddress))
            {
                _chamberList.Remove(item.Key);
                return WriteAddressList();
            }
            return true;
        }

        /// <summary>
        /// entfernt einen Eintrag vom Simpac mit der jeweiligen Seriennummer falls vorhanden
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public bool RemoveEntryWithSerialNumber(string serialNumber)
        {
            foreach (var item in _chamberList.Where(keyValuePair => keyValuePair.Value.SerialNumberSimpati == serialNumber))
            {
                _chamberList.Remove(item.Key);
                return WriteAddressList();

            }

            return true;
        }
        /// <summary>
        /// entfernt einen Eintrag vom Simpac mit dem jeweiligem SimpatiIndex falls vorhanden
        /// </summary>
        /// <param name="simpatiIndex"></param>
        /// <returns></returns>
        public bool RemoveEntryWithSimpatiIndex(ushort simpatiIndex)
        {
            // Returns true when the index is absent without writing the file. Otherwise it removes
            // the entry and returns the result of rewriting the file.
            return !_chamberList.ContainsKey(simpatiIndex) || (_chamberList.Remove(simpatiIndex) && WriteAddressList());
        }

        /// <summary>
        /// Gibt die zur SerialNumber gehörige Ip-Adresse zurück, falls nicht existent wird ein Empty-String zurückgegeben
        /// </summary>
        /// <param name="serialNumber"></param>

        public string GetIpAddress(string serialNumber)
        {
            foreach (var item in _chamberList.Where(keyValuePair => keyValuePair.Value.SerialNumberSimpati == serialNumber))
            {
                return item.Value.IpAddressOrHostname;
            }
            return string.Empty;
        }

        /// <summary>
        /// Gibt ein bestimmtes SimpatChamber-Object aus der List zurück
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public SimpatiChamber GetSimpatiChamber(int index)
        {
            // The index is a position in the sorted order, not a Simpati index. Out of range
            // throws.
            return _chamberList.Values[index];
        }
        #endregion

        #region private Methods

        /// <summary>
        /// Before the file is overwritten, a timestamped backup copy is made. A failed backup only
        /// shows a message, and the write still goes ahead.
        /// </summary>
        private bool WriteAddressList()
        {
            //Sicherheitskopie erstellen
            try
            {
                if (File.Exists(_addressListFileName)) File.Copy(_addressListFileName, _addressListFileName + "_" + DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss") + ".bak", true);
            }
            catch (Exception error)
            {
                MessageBox.Show(Resources.MSG_BackupFailed + Resources.NewLine + Resources.NewLine + error.Message, Resources.MSG_Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            //das sich die Addressliste aendert muss eine neue Liste geschrieben werden
            StreamWriter filewriter = null;
            try
            {
                // The whole file is rewritten from memory in ASCII, one line per chamber:
                // address,port,serial,index,addvars. A null addvars name is written as an empty
                // last field.
                filewriter = new StreamWriter(_addressListFileName, false, Encoding.ASCII);
                //alle SimpatiChambers schreiben
                foreach (var item in _chamberList)
                {
                    //Schreibt die IP-Adresse + Port in die Datei z.B: 127.0.0.1,2049,
                    var outputstring = string.Format("{0},{1},", item.Value.IpAddressOrHostname, item.Value.Port)
                                       //Schreibt die Seriennr. + SimIndex + Datei in die Datei z.B: 800-001,3,simpm
                                       + string.Format("{0},{1},{2}", item.Value.SerialNumberSimpati, item.Value.SimpatiIndex, item.Value.AddvarsFileName);
                    //Schreibt den String in die Datei
                    filewriter.WriteLine(outputstring);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(Resources.MSG_WriteAddressList + Environment.NewLine + Resources.MSG_FileCouldNotBeWrite +
                                Environment.NewLine + Resources.MSG_VerifyFilenameAndWritePermissions + Environment.NewLine + Environment.NewLine + Resources.MSG_Exception + Resources.Combination + exc.Message,
                    Resources.MSG_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                if (filewriter != null) filewriter.Close();
            }

            return true;
        }

        /// <summary>
        /// Returns the number of chambers added. Lines with fewer than 4 fields are skipped. Any
        /// parse error or duplicate index stops reading at that line, shows a message, and keeps
        /// the chambers already added.
        /// </summary>
        public int ReadAddressList(bool setupMode)
        {
            int counter = 0;
            //Nur lesevorgang starten wenn Datei vorhanden
            if (File.Exists(_addressListFileName))
            {
                StreamReader filereader = null;
                try
                {
                    filereader = new StreamReader(_addressListFileName, Encoding.ASCII);
                    var line = filereader.ReadLine();
                    while (line != null)
                    {
                        var token = line.Split(',');
                        // Anzahl der Tokens muss mindestens 4 sein (IP-Adresse + Port + SN + SimIndex + optional AddvarFilename)
                        if (token.Length >= 4)
                        {
                            // The fifth field is optional. Files written without it pass null.
                            string addvarsFile = token.Length > 4 ? token[4] : null;
                            //Pruefen ob der SimpatiChamber erstellt werden kann
                            var simpatiChamber = setupMode ? new SimpatiChamber(token[0], (Convert.ToUInt16(token[1])), token[2], (Convert.ToUInt16(token[3])), addvarsFile) :
                                new SimpatiChamber(counter, token[0], (Convert.ToUInt16(token[1])), token[2], (Convert.ToUInt16(token[3])), addvarsFile, _ignoreSerial, _ignoreNumberOfProfilesAndMessages, _setSerialToChamberName);

                            // Only chambers reporting that they are configured are kept. The
                            // counter passed to the next chamber counts kept entries only.
                            if (simpatiChamber.IsConfiguredAsSimpacInSimpati)
                            {
                                _chamberList.Add(simpatiChamber.SimpatiIndex, simpatiChamber);
                                counter++;
                            }

                        }
                        line = filereader.ReadLine();
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show(Resources.MSG_ReadAddressList + Environment.NewLine + Resources.MSG_FileCouldNotBeOpened +
                        Environment.NewLine + Resources.MSG_VerifyFilenameAndReadPermissions + Environment.NewLine + Environment.NewLine + Resources.MSG_Exception + Resources.Combination + exc.Message, Resources.MSG_Error, MessageBoxButtons.OK,MessageBoxIcon.Error);
                }
                finally
                {
                    if (filereader != null)
                        filereader.Close();
                }
            }
            return counter;
        }

        public void Clear()
        {
            _chamberList.Clear();
        }

        /// <summary>
        /// Adding writes the file at once. A duplicate Simpati index throws before anything is
        /// written.
        /// </summary>
        public bool Add(SimpatiChamber chamber)
        {
            _chamberList.Add(chamber.SimpatiIndex, chamber);
            return WriteAddressList();
        }

        #endregion
    }


}
