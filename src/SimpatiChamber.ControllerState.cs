using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ObriRa.Pos.Shm.Wrapper;
using ObriRa.DALNOLOR.Lib.SimpacInteractions;
using ObriRa.DALNOLOR.Simpati.Driver.C3K.Properties;
using ObriRa.DALNOLOR.Simpati.Lib.Globals;
using ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging;
using Logging = ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
	internal partial class SimpatiChamber : IComparable
	{
		/// <summary>
		/// Mirrors the chamber's automatic-program settings into the controller before a start. The
		/// order is: synchronise the clock, write profile number, lead time, cycle count and start
		/// time, then reset the chamber's forerun values and write the report entry. Each write
		/// goes through SendCommandOrThrow with the auto-start message.
		/// </summary>
		private void StartProgram()
		{
			SyncTimeAndDate();

			var profileNumber = _chamber.GetZpgPrgNum(0);
			// The forerun time is captured here, before SetZpgForerunTime(0) below, so both the
			// LeadTime command and the report still see the original value.
			var forerunTime = _chamber.GetZpgForerunTime();
			SendCommandOrThrow("WRITE HMI.Prog.ProfileNo " + Convert.ToString(profileNumber), Resources.MSG_AutoStart);
			SendCommandOrThrow("WRITE HMI.Prog.LeadTime " + Convert.ToString(forerunTime), Resources.MSG_AutoStart);
			SendCommandOrThrow("WRITE HMI.Prog.ProfileCycles " + Convert.ToString(_chamber.GetZpgTotalLoops(0)), Resources.MSG_AutoStart);

			// The start time is sent as a quoted string built from the chamber's stored start
			// value.
			SendCommandOrThrow("WRITE HMI.Prog.StartTime \"" +
								  ConvertTimeAndDateToLocalString(_chamber.GetZpgTimeStart()) +
								  "\"", Resources.MSG_AutoStart);
			// The forerun time and step are zeroed only after all writes, so the controller has
			// already received the original lead time.
			_chamber.SetZpgForerunTime(0);
			_chamber.SetZpgForerunStep(0);
			// The advance-time suffix is added only for a positive forerun. For example,
			// forerunTime 90 appends the comma, the advance-time text and "00:01:30".
			_chamber.WriteReportEntry(Resources.MSG_AutoStart + Resources.Colon +
									  _chamber.GetZpgPrgName() +
									  (forerunTime > 0
										  ? Resources.Comma + Resources.MSG_AdvanceTime + TimeSpan.FromSeconds(forerunTime)
										  : String.Empty), 0);

		}

		/// <summary>
		/// Polls HMI.Prog.Status once and keeps the chamber's program data and operating-mode bits
		/// in step with the controller. If the status read fails, nothing changes. Any conversion
		/// exception that is not caught locally is logged with the raw status text at the end, and
		/// the remaining steps of that poll are skipped.
		/// </summary>
		private void ProgramModeControlToSimpati()
		{
			var rr = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.Status");
			if (rr.Successful)
			{
				try
				{
					var opMode = _chamber.GetOperatingMode();
					// The status is a bitmask tested against SimPac.Prog_Status flags. opMode
					// above is a snapshot taken once per call, and every later mode test uses it,
					// not the bits changed during the call.
					uint status = ConvUiString2Ui(rr.Data);
					if ((status & (uint)SimPac.Prog_Status.Running) > 0)
					{
						// Automatic program is active
						_autoProgWasRunning = true;
						// Program number, name and cycles
						var r1 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.ProfileNo");
						if (r1.Successful)
						{
							Int32 value = Convert.ToInt32(r1.Data);
							_chamber.SetZpgPrgNum((UInt16)value, 0);
						}
						var r2 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.ProfileName");
						if (r2.Successful)
						{
							string value = r2.Data;
							_chamber.SetZpgPrgName(value);
						}
						// Cycle values go to index 0 of the loop slots, and the loop values read
						// next go to index 1.
						var r3 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.ProfileCycles");
						if (r3.Successful)
						{
							Int32 value = Convert.ToInt32(r3.Data);
							_chamber.SetZpgTotalLoops((UInt16)value, 0);
						}
						var r4 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.ActiveCycles");
						if (r4.Successful)
						{
							Int32 value = Convert.ToInt32(r4.Data);
							_chamber.SetZpgActLoops((UInt16)value, 0);
						}
						// Loops normal
						var r5 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.TotalLoops");
						if (r5.Successful)
						{
							Int32 value = Convert.ToInt32(r5.Data);
							_chamber.SetZpgTotalLoops((UInt16)value, 1);
						}
						var r6 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.ActLoops");
						if (r6.Successful)
						{
							// We simulate the timer countdown
							Int32 value = Convert.ToInt32(r6.Data);
							// The controller's loop counter is turned into a countdown against the
							// total just stored at index 1. For example, total 5 and ActLoops 2
							// give 5 - 2 - 1 = 2. A result below zero is clamped to 0.
							Int32 actLoops = _chamber.GetZpgTotalLoops(1) - value - 1;
							if (actLoops < 0)
							{
								actLoops = 0;
							}
							// Actloops is set countdown
							_chamber.SetZpgActLoops((UInt16)actLoops, 1);
							// Loop mode at index 1 is 1 only when a positive total loop count is
							// stored there.
							_chamber.SetZpgPrgActLoopMode((UInt16)(_chamber.GetZpgTotalLoops(1) > 0 ? 1 : 0), 1);
						}
						// Set line
						var r7 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.Segment");
						if (r7.Successful)
						{
							Int32 value = Convert.ToInt32(r7.Data);
							_chamber.SetZpgPrgActLine((UInt16)value, 0);
						}

						// Forerun time
						var r8 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.LeadTime");
						if (r8.Successful)
						{
							// The lead time read is not stored; the forerun time is always written
							// as 0 while a program runs.
							_chamber.SetZpgForerunTime(0);
						}

						// Time values
						var r9 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.ActiveTime");
						if (r9.Successful)
						{
							var helper = ConvDecimalSep(r9.Data);
							_chamber.SetZpgPrgTimeActive(Convert.ToDouble(helper), 0);
						}
						var r10 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.ProfileTime");
						if (r10.Successful)
						{
							var helper = ConvDecimalSep(r10.Data);
							// ProfileTime is stored in slot 1 and TotalTime in slot 0 of the
							// program time total.
							_chamber.SetZpgPrgTimeTotal(Convert.ToDouble(helper), 1);
						}
						var r11 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.TotalTime");
						if (r11.Successful)
						{
							var helper = ConvDecimalSep(r11.Data);
							_chamber.SetZpgPrgTimeTotal(Convert.ToDouble(helper), 0);
						}

						// Linedata

						// Segment type
						var r12 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.SegmentType");
						if (r12.Successful)
						{
							UInt32 value = Convert.ToUInt32(r12.Data);
							// The segment type is stored in loop slot 2, beside the cycle and loop
							// counters.
							_chamber.SetZpgActLoops((UInt16)value, 2);
						}

						// Duration Line Remaining and total time

						var r13 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.SegmentTotalTime");
						if (r13.Successful)
						{
							//Value is in seconds
							try
							{
								var helper = ConvDecimalSep(r13.Data);
								// Convert.ToUInt32(double) rounds to the nearest even value on a
								// tie, so 12.5 becomes 12 and 13.5 becomes 14. It throws on
								// negative or oversized values, and that is caught locally so the
								// poll continues.
								_chamber.SetZpgPrgActLineTime(Convert.ToUInt32(Convert.ToDouble(helper)), 1);
							}
							catch (Exception e)
							{
								Logging.Logger.Log(LogLevel.Info, "HMI.Prog.SegmentTotalTime|" + r13.Data + "|" + e.Message);
							}
						}
						var r14 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.SegmentRemainTime");
						if (r14.Successful)
						{
							//Value is in seconds
							try
							{
								var helper = ConvDecimalSep(r14.Data);
								_chamber.SetZpgPrgActLineTime(Convert.ToUInt32(Convert.ToDouble(helper)), 0);
							}
							catch (Exception e)
							{
								Logging.Logger.Log(LogLevel.Info, "HMI.Prog.SegmentRemainTime|" + r14.Data + "|" + e.Message);
							}
						}

						// Set flags and reports
						if (((opMode & 4) == 0) && ((opMode & 32) == 0))
						{
							_chamber.DelOperatingMode(59);
							_chamber.SetOperatingMode(4);
							var r20 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.StartTime");
							if (r20.Successful)
							{
								// Expected format is : 2015-6-6-13-47-23
								var date = DateTime.ParseExact(r20.Data, "yyyy-M-d-H-m-s", System.Globalization.CultureInfo.InvariantCulture);
								// The parsed time has Kind Unspecified, so ToUniversalTime treats
								// it as local time. At UTC+2, 2015-6-6-13-47-23 becomes 11:47:23
								// UTC, which is 1433591243 seconds after the epoch.
								var starttime = Convert.ToUInt32((date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified)).TotalSeconds);
								_chamber.SetZpgTimeStart(starttime);
							}
							if (_simpacIntern)
							{
								_chamber.WriteReportEntry(Resources.MSG_C3kPanel_ + Resources.MSG_AutoStart + Resources.Colon + _chamber.GetZpgPrgName(), 0);
							}
						}
						// Bit 32 set while the controller no longer reports the waiting flag means
						// a delayed start has now begun, so the bit is cleared and the start is
						// reported once.
						if (((status & (uint)SimPac.Prog_Status.WaitingDelayedStart) == 0) && ((opMode & 32) != 0))
						{
							_chamber.DelOperatingMode(32);
							_chamber.WriteReportEntry(Resources.MSG_ProgramStartAfter_WaitForStart + Resources.Colon + _chamber.GetZpgPrgName(), 0);
						}
						// Pause bit 8 follows the Pausing flag on each change. Panel reports for
						// pause and continue are written only when _simpacIntern is set.
						if (((status & (uint)SimPac.Prog_Status.Pausing) > 0) && ((opMode & 8) == 0))
						{
							_chamber.SetOperatingMode(8);
							if (_simpacIntern)
							{
								_chamber.WriteReportEntry(Resources.MSG_C3kPanel_ + Resources.MSG_AutoPause + Resources.Colon + _chamber.GetZpgPrgName(), 0);
							}
						}
						if (((status & (uint)SimPac.Prog_Status.Pausing) == 0) && ((opMode & 8) > 0))
						{
							_chamber.DelOperatingMode(8);
							if (_simpacIntern)
							{
								_chamber.WriteReportEntry(Resources.MSG_C3kPanel_ + Resources.MSG_AutoContinue + Resources.Colon + _chamber.GetZpgPrgName(), 0);
							}
						}
					}
					else
					{
						// Automatic Program is not running
						if (((status & (uint)SimPac.Prog_Status.WaitingDelayedStart) > 0) && ((opMode & 32) == 0))
						{
							// Entering the delayed-start wait clears mask 27 (1+2+8+16) and sets
							// 36 (4+32).
							_chamber.DelOperatingMode(27);
							_chamber.SetOperatingMode(36);
							if ((status & (uint)SimPac.Prog_Status.Finished) > 0)
							{
								// XOR clears the Finished bit because the test above ensures that
								// the bit is set. The other status bits are written back
								// unchanged.
								SimPacInteraction.Rts.SendCommand(String.Format("WRITE HMI.Prog.Status {0}", status ^ (uint)SimPac.Prog_Status.Finished));
							}
							if (_simpacIntern)
							{
								try
								{
									var r1 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.ProfileNo");
									if (r1.Successful)
									{
										var value = Convert.ToInt32(r1.Data);
										_chamber.SetZpgPrgNum((UInt16)value, 0);
									}
									// This report uses the list name for the program number just
									// read, not GetZpgPrgName.
									_chamber.WriteReportEntry(Resources.MSG_C3kPanel_ + Resources.MSG_AutoStart + Resources.Colon + _chamber.GetZpgPrgListName(_chamber.GetZpgPrgNum(0)), 0);
									var r2 = SimPacInteraction.Rts.SendCommand("READ HMI.Prog.StartTime");
									if (r2.Successful)
									{
										// Expected format is : 2015-6-6-13-47-23
										var date = DateTime.ParseExact(r2.Data, "yyyy-M-d-H-m-s", System.Globalization.CultureInfo.InvariantCulture);
										// Same local-to-Unix conversion as in the running branch;
										// a parse failure here is logged by the surrounding catch.
										var starttime = Convert.ToUInt32((date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified)).TotalSeconds);
										_chamber.SetZpgTimeStart(starttime);
									}
								}
								catch (Exception e) { Logging.Logger.Log(e); }
							}

							// The wait message is written whether or not _simpacIntern is set,
							// using whatever start time the chamber holds at that point.
							_chamber.WriteReportEntry(Resources.MSG_WaitForProgamStart + ConvertTimeAndDateToLocalString(_chamber.GetZpgTimeStart()), 0);
						}
						// A zero status while bit 4 is set means the program stopped. Mask 61
						// (1+4+8+16+32) is cleared and the stop time is stored as current UTC Unix
						// seconds.
						if ((status == 0) && (0 != (opMode & 4)))
						{
							// Automatic program is inactive
							_chamber.DelOperatingMode(61);
							var nowUnixTime = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
							_chamber.SetZpgTimeStop(Convert.ToUInt32(nowUnixTime));

							if (_simpacIntern)
							{
								_chamber.WriteReportEntry(Resources.MSG_C3kPanel_ + Resources.MSG_AutoStop + Resources.Colon + _chamber.GetZpgPrgName(), 0);
							}
						}
						if ((status == 0) && (0 != (opMode & 32)))
						{
							_chamber.DelOperatingMode(32);
						}
						// The finish is reported only on the first non-running poll after a
						// running one, because _autoProgWasRunning is reset below. The Finished
						// flag makes status non-zero, so this branch never overlaps the
						// zero-status stop branch.
						if (_autoProgWasRunning && ((status & (uint)SimPac.Prog_Status.Finished) != 0) && ((status & (uint)SimPac.Prog_Status.WaitingDelayedStart) == 0) && (0 != (opMode & 4)))
						{
							_chamber.DelOperatingMode(61);
							_chamber.WriteReportEntry(Resources.MSG_AutoProgramFinished + Resources.Colon + _chamber.GetZpgPrgName(), 0);
						}
						// The test uses the opMode snapshot from the start of the call, so bits
						// set earlier in this same poll are not seen here.
						if (0 == (opMode & 4) && 0 == (opMode & 2))
						{
							_chamber.DelOperatingMode(61);
							_chamber.SetOperatingMode(2);
						}
						// The flag is cleared on every non-running poll, so only a later running
						// poll can set it again.
						_autoProgWasRunning = false; // reset
					}
				}
				catch (Exception error)
				{
					Logging.Logger.Log(LogLevel.Info, "HMI.Prog.Status" + "|" + rr.Data + "|" + error.Message);
				}
			}
		}

		/// <summary>
		/// Start or restart the communication
		/// </summary>
		/// <returns>True if communication ok.</returns>
		private bool CommunicationStartOrRestart()
		{
			try
			{
				if (CommunicationMode != CommunicationModes.Disabled)
				{
					// A new SimpacInteractions object is created on each attempt. When
					// communication is disabled, the method returns false without creating one.
					SimPacInteraction = new SimpacInteractions();

					if (IsCommunicationOk)
					{
						SetComment(Resources.MSG_CommunicationStart + Resources.Colon +
								   DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
						// After a successful start, the consecutive-error counter starts again
						// from zero.
						ComEerrorInRowCounter = 0;

						return true;
					}
					// On failure, the mode switches to Offline. The comment text depends on
					// whether a successful communication time was ever recorded, shown as a
					// non-default DateTime.
					CommunicationMode = CommunicationModes.Offline;
					SetComment(LastSuccessfulCommunication != default(DateTime)
								   ? Resources.MSG_OfflineSince + LastSuccessfulCommunication.ToString
									   ("dd.MM.yyyy HH:mm:ss")
								   : Resources.MSG_NoSimPacFound);
					return false;
				}
				return false;
			}
			catch (Exception error)
			{
				// Any exception during the attempt is logged and counted as a failed start.
				Logging.Logger.Log(error);

				return false;
			}
		}

		/// <summary>
		/// Read CPU load from Simpac
		/// There is a minimum difference of 0.1 to write back to chamber to
		/// avoid utilizing SHM too much.
		/// </summary>
		private void CheckCpuLoad()
		{
			var result = SimPacInteraction.Rts.SendCommand("READ CPUload");

			if (result.Successful)
			{
				var value = result.Data;
				value = ConvDecimalSep(value);
				double newLoad = Convert.ToDouble(value);

				// The threshold is 0.09, so a change of 0.1 passes. For example, 12.3 to 12.4 is
				// written, while 12.3 to 12.35 is not.
				if (Math.Abs(newLoad - _lastCpuLoad) > 0.09)
				{
					SetCpuLoad(newLoad);
					_lastCpuLoad = newLoad;
				}
			}
			else
				SetCpuLoad(-1);
		}

		/// <summary>
		/// Initializes program list information
		/// </summary>
		private void InitProgList()
		{
			_chamber.SetMaxDownPrg('d');
			_chamber.SetMaxUpPrg('x');
			_chamber.SetZpgCountPrg(120);

			// Program slots are 1-based and the loop bound is inclusive. Each slot gets an empty
			// name, zero steps and the unused flag.
			for (ushort i = 1; i <= _chamber.GetZpgPrgCount(); i++)
			{
				_chamber.SetZpgPrgListName(i, "");
				_chamber.SetZpgPrgListSteps(i, 0);
				_chamber.SetZpgPrgUsed(i, false);
			}
		}

		/// <summary>
		/// Power failure set set HMI values
		/// </summary>
		private void SetPowerFailConfig()
		{
			// The power-failure setup is sent only when the Extern access bit is set in the SimPac
			// operating mode.
			if ((_simPacOperatingMode & (int)SimPac.ChbMode_EnWriteAcs.Extern) > 0)
			{
				var simPacPFValue = _chamber.GetPowerFailureTime();
				Int32 hmiPfMode;
				// The delta is formatted with the invariant culture and then adjusted by
				// ConvDecimalSep before it is sent.
				var helper = ConvDecimalSep(Convert.ToString(_chamber.GetPowerFailureDelta(), CultureInfo.InvariantCulture));
				// Time is mapped to HMI mode: 240 or more gives mode 1, 0 gives mode 0, and
				// anything else gives mode 2. For example, 120 gives mode 2 and sends P_PFTime 120
				// with the tolerance.
				if (simPacPFValue >= 240)
				{
					hmiPfMode = 1;
				}
				else if (simPacPFValue == 0)
				{
					hmiPfMode = 0;
				}
				else
				{
					hmiPfMode = 2;
					SimPacInteraction.Rts.SendCommand("WRITE P_PFTime " + Convert.ToString(simPacPFValue));
					SimPacInteraction.Rts.SendCommand("WRITE P_PFToleranceVal " + helper);
				}

				// The mode is written last, after any time and tolerance values it relies on.
				SimPacInteraction.Rts.SendCommand("WRITE P_PFMode " + Convert.ToString(hmiPfMode));
			}
		}

		/// <summary>
		/// Power failure read to SHM from HMI
		/// </summary>
		private void GetPowerFailConfig()
		{
			string helper;

			// Inverse of SetPowerFailConfig: mode 0 gives time 0, mode 1 gives 240, and mode 2
			// reads P_PFTime. A stored 300 therefore comes back as 240, and any other mode leaves
			// the time unchanged.
			var result = SimPacInteraction.Rts.SendCommand("READ P_PFMode");
			if (result.Successful)
			{
				helper = ConvDecimalSep(result.Data);

				try
				{
					Int32 value = Convert.ToInt32(helper);
					if (value == 0)
					{
						_chamber.SetPowerFailureTime(0);
					}
					else if (value == 1)
					{
						_chamber.SetPowerFailureTime(240);
					}
					else if (value == 2)
					{
						var result2 = SimPacInteraction.Rts.SendCommand("READ P_PFTime");
						if (result2.Successful)
						{
							helper = ConvDecimalSep(result2.Data);
							var simPacPfVal = Convert.ToInt32(helper);
							_chamber.SetPowerFailureTime((UInt16)simPacPfVal);
						}
					}
				}
				catch (Exception e)
				{
					Logging.Logger.Log(LogLevel.Info, "P_PFMode" + "|" + helper + "|" + e.Message);
				}
			}

			// The tolerance is read even when the mode read fails. Its parse errors are logged
			// separately.
			var result1 = SimPacInteraction.Rts.SendCommand("READ P_PFToleranceVal");
			if (result1.Successful)
			{
				helper = ConvDecimalSep(result1.Data);

				try
				{
					var value = Convert.ToDouble(helper);
					_chamber.SetPowerFailureDelta(value);
				}
				catch (Exception e)
				{
					Logging.Logger.Log(LogLevel.Info, "P_PFToleranceVal" + "|" + helper + "|" + e.Message);
				}
			}
		}

		/// <summary>
		/// Confirm all Errors
		/// </summary>
		private void ConfirmErrors()
		{
			//Response is not relevant
			SimPacInteraction.Rts.SendCommand("WRITE HMI.MS_QuitHorn TRUE");
			// Both quit commands are sent without checking their results. State mask 12 (4+8) is
			// then cleared in the chamber regardless of the replies.
			SimPacInteraction.Rts.SendCommand("WRITE HMI.MS_QuitAll TRUE");
			_chamber.DelOperatingState(12);
		}
	}
}
