/*
 * Drives the season, date/time and time-slot screens of the main window. It fills labels from
 * resources, paints the focused field with a focus brush, and moves values between the on-screen
 * labels and m_dataTAC. The Show methods redraw either from values read through m_dataTAC or, when
 * bForceRefresh is true, from the values already in the labels; a forced redraw also sets the
 * shared m_nUpdate counter to 40. Time-slot edits go through UpdateTimeSlot, which reads the slot
 * index from TimeSlots.Tag, the day index from TS_DAY_NAME.Tag and the focused field from
 * m_sFocusCtrlTS, then writes each change through m_dataTAC. Control Tags carry state between
 * handlers as numeric strings: the slot index, the day index 0 to 8, the mode number and the
 * speed.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using ModbusLib;
using DataTACLib;

using System.Windows.Threading;

namespace TAC_PC_UI
{
    public partial class MainWindow
    {
        #region Seasons

        /// <summary>
        /// bForceRefresh defaults to true. With false, it hides the other screens, enables
        /// m_timerSeason, calls ReadGroupSM(true) and takes the bypass, heating and cooling periods
        /// from GetSeasonPeriod. With true, it re-reads the periods from the twelve *_Set labels
        /// instead, so a redraw keeps what is on screen. The same four locals are reused for all
        /// three features, in that order.
        /// </summary>
        private void ShowSeasonManager(bool bForceRefresh = true)
        {
            if (bForceRefresh)
            {
                // A forced redraw sets the shared m_nUpdate counter to 40, as the other methods
                // here do after a change.
                m_nUpdate = 40;
            }

            labelTitle.Content = Properties.Resources.TD_S_SEASON;
            m_sInfoMessage = Properties.Resources.TD_L_SEASON;

            labelBypassOFF.Content = Properties.Resources.SM_BP_OFF;

            labelBypassOFF_From.Content =
            labelHeatOFF_From.Content =
            labelCoolOFF_From.Content = Properties.Resources.SM_FROM;

            labelBypassOFF_From_Day.Content =
            labelBypassOFF_To_Day.Content =
            labelHeatOFF_From_Day.Content =
            labelHeatOFF_To_Day.Content =
            labelCoolOFF_From_Day.Content =
            labelCoolOFF_To_Day.Content = Properties.Resources.SM_DAY;

            labelBypassOFF_From_Month.Content =
            labelBypassOFF_To_Month.Content =
            labelHeatOFF_From_Month.Content =
            labelHeatOFF_To_Month.Content =
            labelCoolOFF_From_Month.Content =
            labelCoolOFF_To_Month.Content = Properties.Resources.SM_MONTH;

            labelBypassOFF_To.Content =
            labelHeatOFF_To.Content =
            labelCoolOFF_To.Content = Properties.Resources.SM_TO;

            labelHeatOFF.Content = Properties.Resources.SM_POST_HEAT_OFF;

            labelCoolOFF.Content = Properties.Resources.SM_POST_COOL_OFF;

            // Each date rectangle gets the focus brush only when its Name equals
            // m_sFocusCtrlSeason; an unmatched focus name leaves all twelve idle.
            rectangleSeasonBypass_From_Day.Fill = (m_sFocusCtrlSeason == rectangleSeasonBypass_From_Day.Name) ? m_brushControlColorFocusSeasonButton : m_brushControlColorIdleSeasonButton;
            rectangleSeasonBypass_From_Month.Fill = (m_sFocusCtrlSeason == rectangleSeasonBypass_From_Month.Name) ? m_brushControlColorFocusSeasonButton : m_brushControlColorIdleSeasonButton;
            rectangleSeasonHeat_From_Day.Fill = (m_sFocusCtrlSeason == rectangleSeasonHeat_From_Day.Name) ? m_brushControlColorFocusSeasonButton : m_brushControlColorIdleSeasonButton;
            rectangleSeasonHeat_From_Month.Fill = (m_sFocusCtrlSeason == rectangleSeasonHeat_From_Month.Name) ? m_brushControlColorFocusSeasonButton : m_brushControlColorIdleSeasonButton;
            rectangleSeasonCool_From_Day.Fill = (m_sFocusCtrlSeason == rectangleSeasonCool_From_Day.Name) ? m_brushControlColorFocusSeasonButton : m_brushControlColorIdleSeasonButton;
            rectangleSeasonCool_From_Month.Fill = (m_sFocusCtrlSeason == rectangleSeasonCool_From_Month.Name) ? m_brushControlColorFocusSeasonButton : m_brushControlColorIdleSeasonButton;

            rectangleSeasonBypass_To_Day.Fill = (m_sFocusCtrlSeason == rectangleSeasonBypass_To_Day.Name) ? m_brushControlColorFocusSeasonButton : m_brushControlColorIdleSeasonButton;
            rectangleSeasonBypass_To_Month.Fill = (m_sFocusCtrlSeason == rectangleSeasonBypass_To_Month.Name) ? m_brushControlColorFocusSeasonButton : m_brushControlColorIdleSeasonButton;
            rectangleSeasonHeat_To_Day.Fill = (m_sFocusCtrlSeason == rectangleSeasonHeat_To_Day.Name) ? m_brushControlColorFocusSeasonButton : m_brushControlColorIdleSeasonButton;
            rectangleSeasonHeat_To_Month.Fill = (m_sFocusCtrlSeason == rectangleSeasonHeat_To_Month.Name) ? m_brushControlColorFocusSeasonButton : m_brushControlColorIdleSeasonButton;
            rectangleSeasonCool_To_Day.Fill = (m_sFocusCtrlSeason == rectangleSeasonCool_To_Day.Name) ? m_brushControlColorFocusSeasonButton : m_brushControlColorIdleSeasonButton;
            rectangleSeasonCool_To_Month.Fill = (m_sFocusCtrlSeason == rectangleSeasonCool_To_Month.Name) ? m_brushControlColorFocusSeasonButton : m_brushControlColorIdleSeasonButton;

            Int16 nBypassDayFrom = 0;
            Int16 nBypassMonthFrom = 0;
            Int16 nBypassDayTo = 0;
            Int16 nBypassMonthTo = 0;

            // If any GetSeasonPeriod call fails, the method returns at once, so the features after
            // it keep their previous labels and fills. A failure on bypass also returns before
            // NavBar and Seasons are made visible.
            if (!bForceRefresh)
            {
                HideOtherScreens(Convert.ToInt16(Seasons.Tag.ToString()));

                m_timerSeason.IsEnabled = true;

                m_dataTAC.ReadGroupSM(true);

                if (!m_dataTAC.GetSeasonPeriod(DataTAC.SEASON_FEATURE.BYPASS,
                                                ref nBypassDayFrom, ref nBypassMonthFrom, ref nBypassDayTo, ref nBypassMonthTo))
                {
                    return;
                }
            }
            else
            {
                // A cleared label holds "", which Convert.ToInt16 rejects with FormatException. An
                // unset period therefore reads back as 0 and stays cleared below.
                try { nBypassDayFrom = Convert.ToInt16(labelBypassOFF_From_Day_Set.Content.ToString()); } catch (FormatException) { nBypassDayFrom = 0; }
                try { nBypassMonthFrom = Convert.ToInt16(labelBypassOFF_From_Month_Set.Content.ToString()); } catch (FormatException) { nBypassMonthFrom = 0; }
                try { nBypassDayTo = Convert.ToInt16(labelBypassOFF_To_Day_Set.Content.ToString()); } catch (FormatException) { nBypassDayTo = 0; }
                try { nBypassMonthTo = Convert.ToInt16(labelBypassOFF_To_Month_Set.Content.ToString()); } catch (FormatException) { nBypassMonthTo = 0; }
            }

            NavBar.Visibility = Visibility.Visible;
            Seasons.Visibility = System.Windows.Visibility.Visible;

            // A period counts as set only when all four parts are above zero. For example, day 15
            // with month 0 is treated as unset: the labels are emptied and the button is painted
            // idle.
            if ((nBypassDayFrom > 0) && (nBypassMonthFrom > 0) && (nBypassDayTo > 0) && (nBypassMonthTo > 0))
            {
                ButtonSeasonBypass.Fill = m_brushControlColorFocusSeasonButton;
                labelBypassOFF_From_Day_Set.Content = String.Format("{0}", nBypassDayFrom);
                labelBypassOFF_From_Month_Set.Content = String.Format("{0}", nBypassMonthFrom);
                labelBypassOFF_To_Day_Set.Content = String.Format("{0}", nBypassDayTo);
                labelBypassOFF_To_Month_Set.Content = String.Format("{0}", nBypassMonthTo);

            }
            else
            {
                ButtonSeasonBypass.Fill = m_brushControlColorIdleSeasonButton;
                labelBypassOFF_From_Day_Set.Content = "";
                labelBypassOFF_From_Month_Set.Content = "";
                labelBypassOFF_To_Day_Set.Content = "";
                labelBypassOFF_To_Month_Set.Content = "";
            }

            // Heating reuses the bypass locals. On the device path GetSeasonPeriod overwrites
            // them; on the redraw path the heat labels do.
            if (!bForceRefresh)
            {
                if (!m_dataTAC.GetSeasonPeriod(DataTAC.SEASON_FEATURE.HEATING,
                                                ref nBypassDayFrom, ref nBypassMonthFrom, ref nBypassDayTo, ref nBypassMonthTo))
                {
                    return;
                }
            }
            else
            {
                try { nBypassDayFrom = Convert.ToInt16(labelHeatOFF_From_Day_Set.Content.ToString()); } catch (FormatException) { nBypassDayFrom = 0; }
                try { nBypassMonthFrom = Convert.ToInt16(labelHeatOFF_From_Month_Set.Content.ToString()); } catch (FormatException) { nBypassMonthFrom = 0; }
                try { nBypassDayTo = Convert.ToInt16(labelHeatOFF_To_Day_Set.Content.ToString()); } catch (FormatException) { nBypassDayTo = 0; }
                try { nBypassMonthTo = Convert.ToInt16(labelHeatOFF_To_Month_Set.Content.ToString()); } catch (FormatException) { nBypassMonthTo = 0; }
            }

            if ((nBypassDayFrom > 0) && (nBypassMonthFrom > 0) && (nBypassDayTo > 0) && (nBypassMonthTo > 0))
            {
                ButtonSeasonHeat.Fill = m_brushControlColorFocusSeasonButton;
                labelHeatOFF_From_Day_Set.Content = String.Format("{0}", nBypassDayFrom);
                labelHeatOFF_From_Month_Set.Content = String.Format("{0}", nBypassMonthFrom);
                labelHeatOFF_To_Day_Set.Content = String.Format("{0}", nBypassDayTo);
                labelHeatOFF_To_Month_Set.Content = String.Format("{0}", nBypassMonthTo);
            }
            else
            {
                ButtonSeasonHeat.Fill = m_brushControlColorIdleSeasonButton;
                labelHeatOFF_From_Day_Set.Content = "";
                labelHeatOFF_From_Month_Set.Content = "";
                labelHeatOFF_To_Day_Set.Content = "";
                labelHeatOFF_To_Month_Set.Content = "";
            }

            // Cooling follows the same read, test and display steps as bypass and heating.
            if (!bForceRefresh)
            {
                if (!m_dataTAC.GetSeasonPeriod(DataTAC.SEASON_FEATURE.COOLING,
                                                ref nBypassDayFrom, ref nBypassMonthFrom, ref nBypassDayTo, ref nBypassMonthTo))
                {
                    return;
                }
            }
            else
            {
                try { nBypassDayFrom = Convert.ToInt16(labelCoolOFF_From_Day_Set.Content.ToString()); } catch (FormatException) { nBypassDayFrom = 0; }
                try { nBypassMonthFrom = Convert.ToInt16(labelCoolOFF_From_Month_Set.Content.ToString()); } catch (FormatException) { nBypassMonthFrom = 0; }
                try { nBypassDayTo = Convert.ToInt16(labelCoolOFF_To_Day_Set.Content.ToString()); } catch (FormatException) { nBypassDayTo = 0; }
                try { nBypassMonthTo = Convert.ToInt16(labelCoolOFF_To_Month_Set.Content.ToString()); } catch (FormatException) { nBypassMonthTo = 0; }
            }

            if ((nBypassDayFrom > 0) && (nBypassMonthFrom > 0) && (nBypassDayTo > 0) && (nBypassMonthTo > 0))
            {
                ButtonSeasonCool.Fill = m_brushControlColorFocusSeasonButton;
                labelCoolOFF_From_Day_Set.Content = String.Format("{0}", nBypassDayFrom);
                labelCoolOFF_From_Month_Set.Content = String.Format("{0}", nBypassMonthFrom);
                labelCoolOFF_To_Day_Set.Content = String.Format("{0}", nBypassDayTo);
                labelCoolOFF_To_Month_Set.Content = String.Format("{0}", nBypassMonthTo);
            }
            else
            {
                ButtonSeasonCool.Fill = m_brushControlColorIdleSeasonButton;
                labelCoolOFF_From_Day_Set.Content = "";
                labelCoolOFF_From_Month_Set.Content = "";
                labelCoolOFF_To_Day_Set.Content = "";
                labelCoolOFF_To_Month_Set.Content = "";
            }
        }
        #endregion

        #region Date / Time

        /// <summary>
        /// Unlike ShowSeasonManager, both paths hide the other screens, call ReadGroupBS(true) and
        /// enable m_timerDateTime. bForceRefresh only decides whether the values come from
        /// GetTimeCB or from the labels already shown.
        /// </summary>
        private void ShowDateTime(bool bForceRefresh = true)
        {
            if (bForceRefresh)
            {
                m_nUpdate = 40;
            }

            HideOtherScreens(Convert.ToInt16(DateTime.Tag.ToString()));

            m_dataTAC.ReadGroupBS(true);
            m_timerDateTime.IsEnabled = true;


            labelTitle.Content = Properties.Resources.TD_S_CLOCK_DATE;
            m_sInfoMessage = Properties.Resources.TD_L_CLOCK_DATE;

            NavBar.Visibility = Visibility.Visible;
            DateTime.Visibility = System.Windows.Visibility.Visible;

            rectangleSetHour.Fill = (m_sFocusCtrlDateTime == rectangleSetHour.Name) ? m_brushControlColorFocusDateTimeButton : m_brushControlColorIdleDateTimeButton;
            rectangleSetMinute.Fill = (m_sFocusCtrlDateTime == rectangleSetMinute.Name) ? m_brushControlColorFocusDateTimeButton : m_brushControlColorIdleDateTimeButton;
            rectangleSetDay.Fill = (m_sFocusCtrlDateTime == rectangleSetDay.Name) ? m_brushControlColorFocusDateTimeButton : m_brushControlColorIdleDateTimeButton;
            rectangleSetMonth.Fill = (m_sFocusCtrlDateTime == rectangleSetMonth.Name) ? m_brushControlColorFocusDateTimeButton : m_brushControlColorIdleDateTimeButton;
            rectangleSetYear.Fill = (m_sFocusCtrlDateTime == rectangleSetYear.Name) ? m_brushControlColorFocusDateTimeButton : m_brushControlColorIdleDateTimeButton;

            Int16 nTimeDayOfWeek = 0;
            Int16 nTimeHour = 0;
            Int16 nTimeMinute = 0;
            Int16 nTimeSecond = 0;
            Int16 nTimeDay = 0;
            Int16 nTimeMonth = 0;
            Int16 nTimeYear = 0;

            if (!bForceRefresh)
            {
                // GetTimeCB fills the locals by reference, with minute before hour in its
                // parameter list. On failure the method returns before the labels are rewritten,
                // so the screen keeps its previous values.
                if (!m_dataTAC.GetTimeCB(ref nTimeDayOfWeek, ref nTimeMinute, ref nTimeHour, ref nTimeDay, ref nTimeMonth, ref nTimeYear, ref nTimeSecond))
                {
                    return;
                }
            }
            else
            {
                // A FormatException here leaves the local at 0, so an empty or non-numeric label
                // is redrawn as "0".
                try { nTimeHour = Convert.ToInt16(labelSetHour.Content.ToString()); } catch (FormatException) { };
                try { nTimeMinute = Convert.ToInt16(labelSetMinute.Content.ToString()); } catch (FormatException) { };
                try { nTimeDay = Convert.ToInt16(labelSetDay.Content.ToString()); } catch (FormatException) { };
                try { nTimeMonth = Convert.ToInt16(labelSetMonth.Content.ToString()); } catch (FormatException) { };
                try { nTimeYear = Convert.ToInt16(labelSetYear.Content.ToString()); } catch (FormatException) { };
            }

            // Values are written unpadded, so 7 shows as "7", not "07".
            labelSetHour.Content = string.Format("{0}", nTimeHour);
            labelSetMinute.Content = string.Format("{0}", nTimeMinute);
            labelSetDay.Content = string.Format("{0}", nTimeDay);
            labelSetMonth.Content = string.Format("{0}", nTimeMonth);
            labelSetYear.Content = string.Format("{0}", nTimeYear);
        }
        #endregion

        #region Timeslots
        /// <summary>
        /// bDreaseOrIncrease true steps the focused field up; false steps it down. The field is
        /// picked by comparing m_sFocusCtrlTS with the rectangle names. Each new value is shown in
        /// its label and written through m_dataTAC for the current slot and day.
        /// </summary>
        private void UpdateTimeSlot(bool bDreaseOrIncrease)
        {
            m_nUpdate = 40;

            // The schedule timer is switched off during the edit and restored to its saved state
            // at the end, including on the early return. This keeps its ticks from running part
            // way through a change.
            bool bSaveStatusLoopTimeSchedules = m_timerTimeSchedules.IsEnabled;
            m_timerTimeSchedules.IsEnabled = false; // Disable Timer Loop

            // Both Tags must hold numeric strings; Convert.ToInt16 throws otherwise.
            Int16 nTimeSlot = Convert.ToInt16(TimeSlots.Tag.ToString());
            Int16 nDayOfWeek = Convert.ToInt16(TS_DAY_NAME.Tag.ToString());

            // Day index 7 is written to day 0 and then to days 1 through 4. Index 8 is written to
            // day 5 and then to day 6. Indexes 0 to 6 are written to that day alone. Every write
            // below repeats this pattern.
            Int16 nDayWeekValue = nDayOfWeek;

            if (nDayWeekValue == 7)
            {
                nDayWeekValue = 0;
            }
            else if (nDayWeekValue == 8)
            {
                nDayWeekValue = 5;
            }

            if ((m_sFocusCtrlTS == rectangleTS_Hour.Name) || (m_sFocusCtrlTS == rectangleTS_Minute.Name))
            {
                // "--" marks an unset field and is carried as -1. Hour steps run through -1 and 0
                // to 23 and wrap: down from -1 gives 23, down from 0 gives -1, and up from 23
                // gives -1.
                Int16 nHour = (labelTS_Hour.Content.ToString() != "--") ? Convert.ToInt16(labelTS_Hour.Content) : (Int16)(-1);
                Int16 nHourOLD = nHour;

                if ((!bDreaseOrIncrease) && (m_sFocusCtrlTS == rectangleTS_Hour.Name))
                {
                    nHour = (nHour == -1) ? (Int16)23 : (Int16)(nHour - 1);
                }
                else if (m_sFocusCtrlTS == rectangleTS_Hour.Name)
                {
                    nHour = (nHour == 23) ? (Int16)(-1) : (Int16)(nHour + 1);
                }

                Int16 nMinute = (labelTS_Minute.Content.ToString() != "--") ? Convert.ToInt16(labelTS_Minute.Content) : (Int16)(-1);
                Int16 nMinuteOLD = nMinute;

                // Minute steps wrap over 0 to 59: down from 0 or from -1 gives 59, up from 59
                // gives 0, and up from -1 gives 0.
                if ((!bDreaseOrIncrease) && (m_sFocusCtrlTS == rectangleTS_Minute.Name))
                {
                    nMinute = (nMinute <= 0) ? (Int16)59 : (Int16)(nMinute - 1);
                }
                else if (m_sFocusCtrlTS == rectangleTS_Minute.Name)
                {
                    nMinute = (nMinute == 59) ? (Int16)0 : (Int16)(nMinute + 1);
                }

                // Keeps hour and minute both set or both unset. For example, "--:--" with minute
                // focused and a step up gives minute 0, so hour becomes 0 and "00:00" is written.
                // 23:30 with hour focused and a step up gives hour -1, so minute becomes -1 and
                // both show "--".
                if ((nMinuteOLD != nMinute) && (nHour < 0) && (nMinute >= 0))
                {
                    nHour = 0;
                }
                else if ((nHourOLD != nHour) && (nMinute < 0) && (nHour >= 0))
                {
                    nMinute = 0;
                }
                else if ((nMinuteOLD != nMinute) && (nMinute < 0))
                {
                    nHour = -1;
                }
                else if ((nHourOLD != nHour) && (nHour < 0))
                {
                    nMinute = -1;
                }

                // Labels are padded to two digits. A -1 is passed to SetTimeSlotStart as is, while
                // the label shows "--".
                labelTS_Hour.Content = (nHour >= 0) ? string.Format("{0:00}", nHour) : "--";
                labelTS_Minute.Content = (nMinute >= 0) ? string.Format("{0:00}", nMinute) : "--";

                m_dataTAC.SetTimeSlotStart(nHour, nMinute, nTimeSlot, nDayWeekValue);
                if (nDayOfWeek == 7)
                {
                    for (Int16 n = 1; n <= 4; n++)
                    {
                        m_dataTAC.SetTimeSlotStart(nHour, nMinute, nTimeSlot, n);
                    }
                }
                else if (nDayOfWeek == 8)
                {
                    m_dataTAC.SetTimeSlotStart(nHour, nMinute, nTimeSlot, (Int16)6);
                }
            }
            else if (m_sFocusCtrlTS == rectangleTS_Mode.Name)
            {
                // The slot's current mode is read back from the number UpdateOperatingModeTS
                // stored in labelTS_Mode_Set.Tag.
                DataTAC.OPERATING_MODE operatingModeTS = (DataTAC.OPERATING_MODE)Convert.ToInt16(labelTS_Mode_Set.Tag);
                DataTAC.OPERATING_MODE operatingModeTSOld = operatingModeTS;

                DataTAC.OPERATING_MODE operatingMode = DataTAC.OPERATING_MODE.CAs;
                var sFlowUnit = "";

                // Both the mode set on the unit and its flow unit are needed. If either read
                // fails, nothing is changed and the timer state is restored before returning.
                if (!m_dataTAC.GetOperatingModeSet(ref operatingMode) ||
                    !m_dataTAC.GetFlowUnit(ref sFlowUnit))
                {
                    m_timerTimeSchedules.IsEnabled = bSaveStatusLoopTimeSchedules;
                    return;
                }

                // With the unit in CA or TQ, either direction toggles the slot between OFF and
                // that mode.
                if ((operatingMode == DataTAC.OPERATING_MODE.CA) || (operatingMode == DataTAC.OPERATING_MODE.TQ))
                {

                    operatingModeTS = (operatingModeTS == operatingMode) ? DataTAC.OPERATING_MODE.OFF : operatingMode;
                }

                else if ((operatingMode == DataTAC.OPERATING_MODE.LS) || (operatingMode == DataTAC.OPERATING_MODE.CPf) || (operatingMode == DataTAC.OPERATING_MODE.CPs))
                {
                    // With the unit in LS, CPf or CPs, the slot cycles through three values: OFF,
                    // the unit's mode, and TQ (when the flow unit is "%") or otherwise CA. Up runs
                    // OFF, unit mode, CA/TQ, OFF; down runs the reverse. For any other unit mode
                    // the slot mode is left as it was but still written.
                    if (((operatingModeTS == operatingMode) && bDreaseOrIncrease) || ((operatingModeTS == DataTAC.OPERATING_MODE.OFF) && (!bDreaseOrIncrease)))
                    {

                        operatingModeTS = (sFlowUnit == "%") ? DataTAC.OPERATING_MODE.TQ : DataTAC.OPERATING_MODE.CA;
                    }
                    else if ((((operatingModeTS == DataTAC.OPERATING_MODE.CA) || (operatingModeTS == DataTAC.OPERATING_MODE.TQ)) && bDreaseOrIncrease) || ((operatingModeTS == operatingMode) && (!bDreaseOrIncrease)))
                    {

                        operatingModeTS = DataTAC.OPERATING_MODE.OFF;
                    }
                    else
                    {

                        operatingModeTS = operatingMode;
                    }
                }

                // Updates the mode label, its Tag and the speed control's visibility before
                // anything is written.
                UpdateOperatingModeTS(true, operatingModeTS);

                // A null speed Tag counts as 0, which passes the test below.
                Int16 nSetpoint = Convert.ToInt16(rectangleTS_ButtonSpeed.Tag != null ? rectangleTS_ButtonSpeed.Tag : 0);

                // When a slot leaves OFF, a setpoint of 1 is written for it before the new mode,
                // using the same day pattern.
                if ((operatingModeTSOld == DataTAC.OPERATING_MODE.OFF) && (nSetpoint >= 0))
                {
                    m_dataTAC.SetTimeSlotSetpoint((Int16)(1), nTimeSlot, nDayWeekValue);
                    if (nDayOfWeek == 7)
                    {
                        for (Int16 n = 1; n <= 4; n++)
                        {
                            m_dataTAC.SetTimeSlotSetpoint((Int16)(1), nTimeSlot, n);
                        }
                    }
                    else if (nDayOfWeek == 8)
                    {
                        m_dataTAC.SetTimeSlotSetpoint((Int16)(1), nTimeSlot, (Int16)6);
                    }
                }

                m_dataTAC.SetTimeSlotWorkingMode(operatingModeTS, nTimeSlot, nDayWeekValue);
                if (nDayOfWeek == 7)
                {
                    for (Int16 n = 1; n <= 4; n++)
                    {
                        m_dataTAC.SetTimeSlotWorkingMode(operatingModeTS, nTimeSlot, n);
                    }
                }
                else if (nDayOfWeek == 8)
                {
                    m_dataTAC.SetTimeSlotWorkingMode(operatingModeTS, nTimeSlot, (Int16)6);
                }
            }
            else if (m_sFocusCtrlTS == rectangleTS_T_HEAT.Name)
            {
                // Strips a " °C" suffix if present, then steps by 0.5 in either direction; for
                // example, 21.0 stepped up becomes 21.5, shown as "21.5". Parsing and formatting
                // both use the current culture, so the label round-trips.
                double value = Convert.ToDouble(labelTS_SP_HEAT_T.Content.ToString().Replace(" °C", ""));
                value = (bDreaseOrIncrease) ? (value + 0.5) : (value - 0.5);
                labelTS_SP_HEAT_T.Content = string.Format("{0:0.0}", value);

                m_dataTAC.SetTimeSlotSetpointHeat(value, nTimeSlot, nDayWeekValue);
                if (nDayOfWeek == 7)
                {
                    for (Int16 n = 1; n <= 4; n++)
                    {
                        m_dataTAC.SetTimeSlotSetpointHeat(value, nTimeSlot, n);
                    }
                }
                else if (nDayOfWeek == 8)
                {
                    m_dataTAC.SetTimeSlotSetpointHeat(value, nTimeSlot, (Int16)6);
                }
            }
            else if (m_sFocusCtrlTS == rectangleTS_T_COOL.Name)
            {
                // Same 0.5 step as the heating setpoint, written through SetTimeSlotSetpointCool
                // with the same day pattern.
                double value = Convert.ToDouble(labelTS_SP_COOL_T.Content.ToString().Replace(" °C", ""));
                value = (bDreaseOrIncrease) ? (value + 0.5) : (value - 0.5);
                labelTS_SP_COOL_T.Content = string.Format("{0:0.0}", value);

                m_dataTAC.SetTimeSlotSetpointCool(value, nTimeSlot, nDayWeekValue);
                if (nDayOfWeek == 7)
                {
                    for (Int16 n = 1; n <= 4; n++)
                    {
                        m_dataTAC.SetTimeSlotSetpointCool(value, nTimeSlot, n);
                    }
                }
                else if (nDayOfWeek == 8)
                {
                    m_dataTAC.SetTimeSlotSetpointCool(value, nTimeSlot, (Int16)6);
                }
            }

            m_timerTimeSchedules.IsEnabled = bSaveStatusLoopTimeSchedules; // Re-Enabled Timer Loop if TRUE

        }

        /// <summary>
        /// Stores the mode as its Int16 number in labelTS_Mode_Set.Tag, which UpdateTimeSlot and
        /// imageTS_ButtonSpeed_MouseDown read back, and picks the label text. CPf and CPs share one
        /// text. Any mode not listed here, CAs included, shows the OFF text.
        /// </summary>
        private void UpdateOperatingModeTS(bool bAfterUserAction, DataTAC.OPERATING_MODE operatingMode)
        {
            if (bAfterUserAction)
            {
                m_nUpdate = 40;
            }

            labelTS_Mode_Set.Tag = String.Format("{0}", (Int16)operatingMode);

            if (operatingMode == DataTAC.OPERATING_MODE.LS)
            {
                labelTS_Mode_Set.Content = Properties.Resources.BS_S_LS;
            }
            else if (operatingMode == DataTAC.OPERATING_MODE.CA)
            {
                labelTS_Mode_Set.Content = Properties.Resources.BS_S_CA;
            }
            else if (operatingMode == DataTAC.OPERATING_MODE.CPf || operatingMode == DataTAC.OPERATING_MODE.CPs)
            {
                labelTS_Mode_Set.Content = Properties.Resources.BS_S_CP;
            }
            else if (operatingMode == DataTAC.OPERATING_MODE.TQ)
            {
                labelTS_Mode_Set.Content = Properties.Resources.BS_S_TQ;
            }
            else
            {
                labelTS_Mode_Set.Content = Properties.Resources.BS_S_OFF;
            }


            // The speed control is hidden when the mode is CAs or OFF.
            imageTS_ButtonSpeed.Visibility =
            labelTS_ButtonSpeed.Visibility =
            rectangleTS_ButtonSpeed.Visibility = ((operatingMode != DataTAC.OPERATING_MODE.CAs) && (operatingMode != DataTAC.OPERATING_MODE.OFF)) ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Normalises nSpeed, shows it on the speed button and stores the result in
        /// rectangleTS_ButtonSpeed.Tag; it returns true in every case. A negative input is taken by
        /// absolute value, then clamped to 1 to 4, so -3 becomes 3 and 0 becomes 1.
        /// </summary>
        private bool UpdateSpeedTS(bool bAfterUserAction, Int16 nSpeed, DataTAC.OPERATING_MODE operatingModeTS)
        {
            if (bAfterUserAction)
            {
                m_nUpdate = 40;
            }

            Convert.ToInt16(TimeSlots.Tag.ToString());
            Convert.ToInt16(TS_DAY_NAME.Tag.ToString());

            nSpeed = Math.Abs(nSpeed);

            nSpeed = Math.Max(Math.Min(nSpeed, (Int16)4), (Int16)1);
            // When GetFixedOperatingMode is false for the slot mode, 2 is skipped and becomes 3,
            // so only 1, 3 and 4 occur.
            nSpeed = ((nSpeed == 2) && (!m_dataTAC.GetFixedOperatingMode(operatingModeTS))) ? (Int16)3 : nSpeed;

            rectangleTS_ButtonSpeed.Tag = string.Format("{0}", nSpeed);

            // 4 shows BOOST. With a fixed mode, 1, 2 and 3 show I, II and III. Otherwise 3 shows
            // the reduced-speed text with the first image, and 1 shows the normal-speed text with
            // the second image.
            if (nSpeed > 3)
            {
                imageTS_ButtonSpeed.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedIII.png"));
                labelTS_ButtonSpeed.Content = "BOOST";
            }
            else if (nSpeed == 2)
            {
                imageTS_ButtonSpeed.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedII.png"));
                labelTS_ButtonSpeed.Content = "II";
            }
            else if (nSpeed == 3)
            {
                if (m_dataTAC.GetFixedOperatingMode(operatingModeTS))
                {
                    imageTS_ButtonSpeed.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedIII.png"));
                    labelTS_ButtonSpeed.Content = "III";
                }
                else
                {
                    imageTS_ButtonSpeed.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedI.png"));
                    labelTS_ButtonSpeed.Content = Properties.Resources.CTL_SPEED_REDUCED;
                }
            }
            else if (m_dataTAC.GetFixedOperatingMode(operatingModeTS))
            {
                imageTS_ButtonSpeed.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedI.png"));
                labelTS_ButtonSpeed.Content = "I";
            }
            else
            {
                imageTS_ButtonSpeed.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedII.png"));
                labelTS_ButtonSpeed.Content = Properties.Resources.CTL_SPEED_NORMAL;
            }

            return true;
        }
        #endregion

        #region event
        /// <summary>
        /// Calls ShowDateTime with its default true, so the labels are redrawn from their own
        /// values rather than from GetTimeCB, though ReadGroupBS still runs.
        /// </summary>
        private void NavRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowDateTime();
        }

        /// <summary>
        /// Steps the day index down through 0 to 8, wrapping from 0 to 8. The Tag keeps the index
        /// for UpdateTimeSlot and the speed handler.
        /// </summary>
        private void TS_DAY_LEFT_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Int16 nDayTypeIndex = (Int16)(Convert.ToInt32(TS_DAY_NAME.Tag.ToString()) - 1);
            nDayTypeIndex = (nDayTypeIndex >= 0) ? nDayTypeIndex : (Int16)8;
            TS_DAY_NAME.Tag = string.Format("{0}", nDayTypeIndex);
            TS_DAY_NAME.Content = GetTextForDayOfWeek(nDayTypeIndex);
        }

        /// <summary>
        /// Steps the day index up modulo 9, so 8 wraps to 0.
        /// </summary>
        private void TS_DAY_RIGHT_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Int16 nDayTypeIndex = (Int16)((Convert.ToInt16(TS_DAY_NAME.Tag.ToString()) + 1) % 9);
            TS_DAY_NAME.Tag = string.Format("{0}", nDayTypeIndex);
            TS_DAY_NAME.Content = GetTextForDayOfWeek(nDayTypeIndex);
        }

        /// <summary>
        /// Advances the slot speed one step and writes it as a negative setpoint for the slot and
        /// day, with day indexes 7 and 8 expanded as in UpdateTimeSlot.
        /// </summary>
        private void imageTS_ButtonSpeed_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Int16 nTimeSlot = Convert.ToInt16(TimeSlots.Tag.ToString());
            Int16 nDayOfWeek = Convert.ToInt16(TS_DAY_NAME.Tag.ToString());

            Int16 nDayValue = nDayOfWeek;

            if (nDayValue == 7)
            {
                nDayValue = 0;
            }
            else if (nDayValue == 8)
            {
                nDayValue = 5;
            }


            // (Tag + 1) % 5 turns 4 into 0, which UpdateSpeedTS clamps to 1. A fixed mode
            // therefore cycles 1, 2, 3, 4, and other modes cycle 1, 3, 4. A null mode Tag counts
            // as mode 0.
            UpdateSpeedTS(true, (Int16)((Convert.ToInt16(rectangleTS_ButtonSpeed.Tag.ToString()) + 1) % 5), (DataTAC.OPERATING_MODE)(labelTS_Mode_Set.Tag != null ? Convert.ToInt16(labelTS_Mode_Set.Tag) : 0));

            // The Tag is read again after UpdateSpeedTS, so the normalised speed is written,
            // negated: speed 3 is stored as -3.
            m_dataTAC.SetTimeSlotSetpoint((Int16)(-Convert.ToInt16(rectangleTS_ButtonSpeed.Tag.ToString())), nTimeSlot, nDayValue);
            if (nDayOfWeek == 7)
            {
                for (Int16 n = 1; n <= 4; n++)
                {
                    m_dataTAC.SetTimeSlotSetpoint((Int16)(-Convert.ToInt16(rectangleTS_ButtonSpeed.Tag.ToString())), nTimeSlot, n);
                }
            }
            else if (nDayOfWeek == 8)
            {
                m_dataTAC.SetTimeSlotSetpoint((Int16)(-Convert.ToInt16(rectangleTS_ButtonSpeed.Tag.ToString())), nTimeSlot, (Int16)6);
            }
        }
        #endregion

        #region Event Buttons Step Timer
        /// <summary>
        /// The up and down buttons step the focused time-slot field through UpdateTimeSlot, with
        /// true meaning up.
        /// </summary>
        private void rectangleTS_UP_Click(object sender, RoutedEventArgs e)
        {
            UpdateTimeSlot(true);
        }

        private void rectangleTS_DOWN_Click(object sender, RoutedEventArgs e)
        {
            UpdateTimeSlot(false);
        }
        #endregion


        #region checkbtn
        /// <summary>
        /// Each slot selector puts its zero-based index, 0 to 5, into TimeSlots.Tag, which
        /// UpdateTimeSlot and the speed handler read, then calls ShowTimeSlots(false).
        /// </summary>
        private void rectangleTS1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TimeSlots.Tag = "0";
            ShowTimeSlots(false);
        }

        private void rectangleTS2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TimeSlots.Tag = "1";
            ShowTimeSlots(false);
        }

        private void rectangleTS3_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TimeSlots.Tag = "2";
            ShowTimeSlots(false);
        }

        private void rectangleTS4_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TimeSlots.Tag = "3";
            ShowTimeSlots(false);
        }

        private void rectangleTS5_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TimeSlots.Tag = "4";
            ShowTimeSlots(false);
        }

        private void rectangleTS6_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TimeSlots.Tag = "5";
            ShowTimeSlots(false);
        }

        /// <summary>
        /// These handlers select the same slots as the rectangle handlers above, index for index.
        /// </summary>
        private void TS1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TimeSlots.Tag = "0";
            ShowTimeSlots(false);
        }

        private void TS2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TimeSlots.Tag = "1";
            ShowTimeSlots(false);
        }

        private void TS3_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TimeSlots.Tag = "2";
            ShowTimeSlots(false);
        }

        private void TS4_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TimeSlots.Tag = "3";
            ShowTimeSlots(false);
        }

        private void TS5_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TimeSlots.Tag = "4";
            ShowTimeSlots(false);
        }

        private void TS6_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TimeSlots.Tag = "5";
            ShowTimeSlots(false);
        }

        /// <summary>
        /// Focus handlers store the rectangle's Name in m_sFocusCtrlTS, the value UpdateTimeSlot
        /// compares to decide which field the up and down buttons change. The label handler sets
        /// the same focus as the hour rectangle.
        /// </summary>
        private void rectangleTS_Hour_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            m_sFocusCtrlTS = rectangleTS_Hour.Name;
            ShowTimeSlots(true);
        }

        private void labelTS_Hour_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_sFocusCtrlTS = rectangleTS_Hour.Name;
            ShowTimeSlots(true);
        }

        private void rectangleTS_Minute_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            m_sFocusCtrlTS = rectangleTS_Minute.Name;
            ShowTimeSlots(true);
        }
        #endregion
}
}
