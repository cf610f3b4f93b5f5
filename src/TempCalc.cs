/*
 * Feeds a controller-side temperature calculation. The communication loop writes measured
 * temperatures, humidity, pressure and a climate temperature to HMI.LT variables through "WRITE"
 * commands. At most once per interval, RunTempCalc reads the active values back, smooths them,
 * writes the midpoint of the active temperatures and the smoothed humidity as reference values,
 * and sets the auto-adjust flag on a rising trigger edge. The constructor builds the variable
 * names and detects the culture's decimal separator. InitTempCalc is expected before RunTempCalc
 * so statuses are loaded and the edge state is armed. Numbers are always sent with '.' as decimal
 * point.
 */
using System;
using ObriRa.DALNOLOR.Lib.SimpacInteractions;
using ObriRa.DALNOLOR.Lib.SimpacInteractions.Rts;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    internal class TempCalc
    {
        #region constants and fields
        /// <summary>
        /// Public setters take slot numbers 1 to 15, which map to array index 0 to 14 and to the
        /// names MV_AV[1] to MV_AV[15].
        /// </summary>
        private const int MaxTempValues = 15;

        /// <summary>
        /// Smoothed temperatures per slot. They start at 0 and change only in RunTempCalc.
        /// </summary>
        private readonly double[] _tempValuesAverage;
        /// <summary>
        /// Status per slot. It starts at -1 and is refreshed from the controller; only slots with
        /// status 1 are averaged and used for the midpoint.
        /// </summary>
        private readonly int[] _tempValuesAverageStatus;

        private readonly string[] _tempValuesAverageName;
        private readonly string[] _tempValuesAverageStatusName;

        private readonly string _humValueAverageName;
        private readonly string _humValueAverageStatusName;
        private double _humValueAverage;
        private int _humValueStatus;

        private readonly string _humValueRefTypeName;

        private readonly string _pressureValueName;
        private readonly string _pressureStatusName;
        private double _pressureValue;
        private int _pressureValueStatus;

        private readonly string _tempClimaAvName;
        private readonly string _tempClimaAvStatusName;
        private double _tempClimaValue;
        private int _tempClimaAvStatus;


        /// <summary>
        /// True when the current culture parses ',' as decimal point. Readbacks are then converted
        /// before parsing.
        /// </summary>
        private readonly bool _useGermanDecimalSep;
        private readonly int _intervallSeconds;
        /// <summary>
        /// The trigger value from the previous run, used to detect a rising edge.
        /// </summary>
        private bool _lastAutoAdjState;
        private readonly SimpacInteractions _simPacInteraction;

        /// <summary>
        /// Set at construction, so the first calculation happens only one interval after the object
        /// is created.
        /// </summary>
        private DateTime _last = DateTime.Now;
        #endregion

        #region constructor
        public TempCalc(SimpacInteractions simPacInteraction, int intervallSeconds)
        {
            _intervallSeconds = intervallSeconds;
            try
            {
                double d = Convert.ToDouble("123,4");

                if ((d > 123.3) && (d < 123.5))
                {
                    _useGermanDecimalSep = true;
                }
                else
                {
                    _useGermanDecimalSep = false;
                }

            }
            catch (Exception)
            {
                _useGermanDecimalSep = false;
            }

            _simPacInteraction = simPacInteraction;
            _tempValuesAverage = new double[MaxTempValues];
            _tempValuesAverageStatus = new int[MaxTempValues];
            _tempValuesAverageName = new string[MaxTempValues];

            _tempValuesAverageStatusName = new string[MaxTempValues];
            for (int i = 0; i < MaxTempValues; i++)
            {
                _tempValuesAverageName[i] = "HMI.LT.MV_AV[" + (i + 1).ToString() + "]";
                _tempValuesAverageStatusName[i] = "HMI.LT.MV_Status[" + (i + 1).ToString() + "]";
                // -1 marks a slot as not yet read from the controller.
                _tempValuesAverageStatus[i] = -1;
            }

            _humValueAverageName = "HMI.LT.MV_AV_Hum";
            _humValueAverageStatusName = "HMI.LT.MV_StatusHum";
            _humValueRefTypeName = "HMI.LT.SelRefHum";
            _humValueStatus = -1;

            _pressureValueName = "HMI.LT.MV_Press_AV";
            _pressureStatusName = "HMI.LT.MV_Press_Status";
            _pressureValueStatus = -1;
            // Stays 965 until SetPressureValue is called.
            _pressureValue = 965;

            _tempClimaAvName = "HMI.LT.MV_TClima_AV";
            _tempClimaAvStatusName = "HMI.LT.MV_TClima_Status";
            _tempClimaAvStatus = -1;
        }
        #endregion

        #region public functions
        /// <summary>
        /// Loads the slot and humidity statuses; values below -1 and failed reads keep the previous
        /// status. A non-numeric reply throws from Convert.ToInt32. It sets the last trigger to
        /// true, so a trigger that is already high at start does not count as a rising edge.
        /// </summary>
        public void InitTempCalc()
        {
            for (int i = 0; i < MaxTempValues; i++)
            {
                Return<string> retVal = _simPacInteraction.Rts.SendCommand("READ " + _tempValuesAverageStatusName[i]);
                if (retVal.Successful)
                {
                    int valTmp = Convert.ToInt32(retVal.Data);
                    if (valTmp >= -1)
                    {
                        _tempValuesAverageStatus[i] = valTmp;
                    }
                }
            }

            Return<string> retValHum = _simPacInteraction.Rts.SendCommand("READ " + _humValueAverageStatusName);
            if (retValHum.Successful)
            {
                int valTmp = Convert.ToInt32(retValHum.Data);
                if (valTmp >= -1)
                {
                    _humValueStatus = valTmp;
                }
            }

            _lastAutoAdjState = true;
        }

        /// <summary>
        /// Indexes outside 1 to 15 are ignored. The value is formatted in the current culture and
        /// ',' is replaced by '.'; for example, 23,5 is sent as 23.5.
        /// </summary>
        public void SetMvTemp(int index, double value)
        {
            if ((index > 0) && (index <= MaxTempValues))
            {
                string valueString = Convert.ToString(value);
                valueString = valueString.Replace(",", ".");
                _simPacInteraction.Rts.SendCommand("WRITE " + _tempValuesAverageName[index - 1] + " " + valueString);
            }
        }

        public void SetMvTempState(int index, int value)
        {
            if ((index > 0) && (index <= MaxTempValues))
            {
                string valueString = Convert.ToString(value);
                valueString = valueString.Replace(",", ".");
                _simPacInteraction.Rts.SendCommand("WRITE " + _tempValuesAverageStatusName[index - 1] + " " + valueString);
            }
        }

        /// <summary>
        /// Only index 1 exists for humidity; any other index is ignored.
        /// </summary>
        public void SetMvHum(int index, double value)
        {
            if (index == 1)
            {
                string valueString = Convert.ToString(value);
                valueString = valueString.Replace(",", ".");
                _simPacInteraction.Rts.SendCommand("WRITE " + _humValueAverageName + " " + valueString);
            }
        }

        /// <summary>
        /// The range test allows index 1 only.
        /// </summary>
        public void SetMvHumState(int index, int value)
        {
            if ((index > 0) && (index <= 1))
            {
                string valueString = Convert.ToString(value);
                valueString = valueString.Replace(",", ".");
                _simPacInteraction.Rts.SendCommand("WRITE " + _humValueAverageStatusName + " " + valueString);
            }
        }

        /// <summary>
        /// Written without range checks; the loop passes 0 to 2.
        /// </summary>
        public void SetHumRefType(int type)
        {
            string valueString = Convert.ToString(type);
            _simPacInteraction.Rts.SendCommand("WRITE " + _humValueRefTypeName + " " + valueString);
        }

        public int GetTempMaxTempValues()
        {
            return MaxTempValues;
        }

        /// <summary>
        /// This setter and the three below store the value in a field and write it at once. The
        /// stored fields are not read back anywhere in this class.
        /// </summary>
        public void SetPressureValue(double value)
        {
            _pressureValue = value;
            string valueString = Convert.ToString(_pressureValue);
            valueString = valueString.Replace(",", ".");
            _simPacInteraction.Rts.SendCommand("WRITE " + _pressureValueName + " " + valueString);
        }

        public void SetPressureState(int value)
        {
            _pressureValueStatus = value;
            string valueString = Convert.ToString(_pressureValueStatus);
            valueString = valueString.Replace(",", ".");
            _simPacInteraction.Rts.SendCommand("WRITE " + _pressureStatusName + " " + valueString);
        }

        public void Set_TClima_Value(double value)
        {
            _tempClimaValue = value;
            string valueString = Convert.ToString(_tempClimaValue);
            valueString = valueString.Replace(",", ".");
            _simPacInteraction.Rts.SendCommand("WRITE " + _tempClimaAvName + " " + valueString);
        }

        public void Set_TClima_State(int value)
        {
            _tempClimaAvStatus = value;
            string valueString = Convert.ToString(_tempClimaAvStatus);
            valueString = valueString.Replace(",", ".");
            _simPacInteraction.Rts.SendCommand("WRITE " + _tempClimaAvStatusName + " " + valueString);
        }

        /// <summary>
        /// Called on every communication pass, but it acts only when the interval has passed. With
        /// the 10 s interval set by the loop, most calls send nothing.
        /// </summary>
        public void RunTempCalc(bool trigger)
        {
            DateTime dateTime = DateTime.Now;
            TimeSpan timeSpan = dateTime - _last;
            if (timeSpan.TotalSeconds >= _intervallSeconds)
            {
                for (int i = 0; i < MaxTempValues; i++)
                {
                    Return<string> retValState = _simPacInteraction.Rts.SendCommand("READ " + _tempValuesAverageStatusName[i]);
                    if (retValState.Successful)
                    {
                        // Statuses are refreshed on each run before averaging, so changes made by
                        // the loop's setters are picked up here.
                        int valTmp = Convert.ToInt32(retValState.Data);
                        if (valTmp >= -1)
                        {
                            _tempValuesAverageStatus[i] = valTmp;
                        }
                    }
                }

                for (int i = 0; i < MaxTempValues; i++)
                {
                    if (_tempValuesAverageStatus[i] == 1)
                    {
                        Return<string> retVal = _simPacInteraction.Rts.SendCommand("READ " + _tempValuesAverageName[i]);
                        if (retVal.Successful)
                        {
                            string valueString = retVal.Data;
                            if (_useGermanDecimalSep)
                            {
                                valueString = retVal.Data.Replace(".", ",");
                            }
                            // Exponential smoothing with weight 0.1 for the new reading. Starting
                            // from 0, a steady 20 gives 2, then 3.8, then 5.42, so the value
                            // converges only over many runs.
                            _tempValuesAverage[i] = 0.9 * _tempValuesAverage[i] + 0.1 * Convert.ToDouble(valueString);
                        }
                    }
                }

                Return<string> retValHum = _simPacInteraction.Rts.SendCommand("READ " + _humValueAverageName);
                if (retValHum.Successful)
                {
                    string valueString = retValHum.Data;
                    if (_useGermanDecimalSep)
                    {
                        valueString = retValHum.Data.Replace(".", ",");
                    }
                    // Humidity is smoothed on every run, whatever its status.
                    _humValueAverage = 0.9 * _humValueAverage + 0.1 * Convert.ToDouble(valueString);
                }

                // Start values for the min and max search over active slots. If no slot is active,
                // they stay as they are and the midpoint below works out to exactly 0.
                double min = 9999999.99;
                double max = -9999999.99;
                for (int i = 0; i < MaxTempValues; i++)
                {
                    if (_tempValuesAverageStatus[i] == 1)
                    {
                        if (_tempValuesAverage[i] < min)
                        {
                            min = _tempValuesAverage[i];
                        }

                        if (_tempValuesAverage[i] > max)
                        {
                            max = _tempValuesAverage[i];
                        }
                    }
                }
                // The midpoint of the active averages; for example, 20 and 24 give 22. The value
                // is then sent with '.' as decimal point.
                string valueTemp180 = Convert.ToString(min + ((max - min) / 2));
                valueTemp180 = valueTemp180.Replace(",", ".");
                _simPacInteraction.Rts.SendCommand("WRITE HMI.LT.RefTemp " + valueTemp180);

                string valueHum180 = Convert.ToString(_humValueAverage);
                valueHum180 = valueHum180.Replace(",", ".");
                _simPacInteraction.Rts.SendCommand("WRITE HMI.LT.RefHum " + valueHum180);

                // TRUE is written only when the trigger goes from false to true; every other run
                // writes FALSE. For example, the sequence false, true, true writes FALSE, TRUE,
                // FALSE.
                if (trigger && !_lastAutoAdjState)
                {
                    _simPacInteraction.Rts.SendCommand("WRITE HMI.LT.Set_Auto_Adj TRUE");
                }
                else
                {
                    _simPacInteraction.Rts.SendCommand("WRITE HMI.LT.Set_Auto_Adj FALSE");
                }
                _lastAutoAdjState = trigger;
                // Updated only when the calculation ran, so the interval counts from the last real
                // run.
                _last = dateTime;

            }
        }
        #endregion
    }
}
