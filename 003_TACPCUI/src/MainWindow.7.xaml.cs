/*
 * Handles mouse and click input on the main window for five kinds of settings: time-slot fields,
 * seasonal on/off periods, date and time, the scrolling parameter list with its edit views, and
 * one maintenance button. Three focus strings (m_sFocusCtrlTS, m_sFocusCtrlSeason,
 * m_sFocusCtrlDateTime) hold the Name of the field last clicked. MouseDown handlers set one of
 * them, and the shared up/down handlers read it to decide which value to step. Current values are
 * read back from label Content and not from a separate model. Each changed value is passed to
 * m_dataTAC first and then written back to its label, so the label always shows the last value
 * sent. Whether a season feature is on is known only from the Fill of its button, compared against
 * the idle brush.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Drawing.Text;
using System.Windows.Threading;
using ModbusLib;
using DataTACLib;
using System.Windows.Markup;

namespace TAC_PC_UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {   


        /// <summary>
        /// Clicking the minute label gives focus to the minute rectangle, so the label and its
        /// rectangle behave as one target.
        /// </summary>
        private void labelTS_Minute_MouseDown(object sender, MouseButtonEventArgs e)
        {
          // Focus is stored as the rectangle's Name and not the label's, so a click on either
          // control leaves the same focus string.
          m_sFocusCtrlTS = rectangleTS_Minute.Name;
            // This is called after the focus string is assigned, so any use of it during the
            // redraw sees the new field.
            ShowTimeSlots(true);
        }

        private void rectangleTS_Mode_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            m_sFocusCtrlTS = rectangleTS_Mode.Name;
            ShowTimeSlots(true);
        }

        /// <summary>
        /// The mode label maps to rectangleTS_Mode, the same focus its rectangle handler sets.
        /// </summary>
        private void labelTS_Mode_Set_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_sFocusCtrlTS = rectangleTS_Mode.Name;
            ShowTimeSlots(true);
        }

        private void rectangleTS_T_COOL_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            m_sFocusCtrlTS = rectangleTS_T_COOL.Name;
            ShowTimeSlots(true);
        }

        /// <summary>
        /// The cool setpoint label maps to rectangleTS_T_COOL, so it selects the same field as its
        /// rectangle.
        /// </summary>
        private void labelTS_SP_COOL_T_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_sFocusCtrlTS = rectangleTS_T_COOL.Name;
            ShowTimeSlots(true);
        }

        private void rectangleTS_T_HEAT_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            m_sFocusCtrlTS = rectangleTS_T_HEAT.Name;
            ShowTimeSlots(true);
        }

        /// <summary>
        /// The heat setpoint label maps to rectangleTS_T_HEAT, so it selects the same field as its
        /// rectangle.
        /// </summary>
        private void labelTS_SP_HEAT_T_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_sFocusCtrlTS = rectangleTS_T_HEAT.Name;
            ShowTimeSlots(true);
        }

        /// <summary>
        /// Toggles the cooling season feature. Turning it on fills in a whole-year period, and
        /// turning it off clears the labels and sends all zeros. Either way, exactly one
        /// SetSeasonPeriod call follows.
        /// </summary>
        private void ButtonSeasonCool_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //Cool
            m_sFocusCtrlSeason = ButtonSeasonCool.Name;
            // These start at zero so the off path sends 0/0 to 0/0 without assigning them again.
            short nFromDay = 0;
            short nFromMonth = 0;
            short nToDay = 0;
            short nToMonth = 0;
            // Brush does not overload ==, so this is a reference test. It is true only while Fill
            // is the very m_brushControlColorIdleSeasonButton instance, and that instance is what
            // marks the feature as off.
            if (ButtonSeasonCool.Fill == m_brushControlColorIdleSeasonButton)
            {
                // Switching on defaults the period to the full year, from day 1 of month 1 to day
                // 31 of month 12.
                nFromDay = 1;
                nFromMonth = 1;
                nToDay = 31;
                nToMonth = 12;
                // Fill is swapped to the focus brush instance, and that swap is what later makes
                // the feature count as on.
                ButtonSeasonCool.Fill = m_brushControlColorFocusSeasonButton;
                labelCoolOFF_From_Day_Set.Content = string.Format("{0}", nFromDay);
                labelCoolOFF_From_Month_Set.Content = string.Format("{0}", nFromMonth);
                labelCoolOFF_To_Day_Set.Content = string.Format("{0}", nToDay);
                labelCoolOFF_To_Month_Set.Content = string.Format("{0}", nToMonth);
            }
            else
            {
                // Switching off puts back the exact idle brush instance, so the reference checks
                // in the field handlers block editing again.
                ButtonSeasonCool.Fill = m_brushControlColorIdleSeasonButton;
                // The labels are emptied rather than set to 0. UpdateSeasonPeriod parses an empty
                // label as 0 through its FormatException fallback.
                labelCoolOFF_From_Day_Set.Content = "";
                labelCoolOFF_From_Month_Set.Content = "";
                labelCoolOFF_To_Day_Set.Content = "";
                labelCoolOFF_To_Month_Set.Content = "";
            }
            // m_nUpdate gets 40 here, the same value the season and date-time handlers in this
            // file assign before they change data.
            m_nUpdate = 40;
            // The values sent match the labels just written: 1, 1, 31, 12 when turned on, or four
            // zeros when turned off.
            m_dataTAC.SetSeasonPeriod(DataTAC.SEASON_FEATURE.COOLING, nFromDay, nFromMonth, nToDay, nToMonth);
        }

        /// <summary>
        /// Heating toggle. It follows the same on/off rules as the cooling toggle, using the heat
        /// labels and SEASON_FEATURE.HEATING.
        /// </summary>
        private void ButtonSeasonHeat_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //heat
            m_sFocusCtrlSeason = ButtonSeasonHeat.Name;
            short nFromDay = 0;
            short nFromMonth = 0;
            short nToDay = 0;
            short nToMonth = 0;
            // This is a reference comparison, so only the idle brush instance counts as off.
            if (ButtonSeasonHeat.Fill == m_brushControlColorIdleSeasonButton)
            {
                nFromDay = 1;
                nFromMonth = 1;
                nToDay = 31;
                nToMonth = 12;
                ButtonSeasonHeat.Fill = m_brushControlColorFocusSeasonButton;
                labelHeatOFF_From_Day_Set.Content = string.Format("{0}", nFromDay);
                labelHeatOFF_From_Month_Set.Content = string.Format("{0}", nFromMonth);
                labelHeatOFF_To_Day_Set.Content = string.Format("{0}", nToDay);
                labelHeatOFF_To_Month_Set.Content = string.Format("{0}", nToMonth);
            }
            else
            {
                ButtonSeasonHeat.Fill = m_brushControlColorIdleSeasonButton;
                labelHeatOFF_From_Day_Set.Content = "";
                labelHeatOFF_From_Month_Set.Content = "";
                labelHeatOFF_To_Day_Set.Content = "";
                labelHeatOFF_To_Month_Set.Content = "";
            }
            // The same m_nUpdate value as the other season handlers.
            m_nUpdate = 40;
            m_dataTAC.SetSeasonPeriod(DataTAC.SEASON_FEATURE.HEATING, nFromDay, nFromMonth, nToDay, nToMonth);
        }

        /// <summary>
        /// Bypass toggle. It follows the same on/off rules as the cooling toggle, using the bypass
        /// labels and SEASON_FEATURE.BYPASS.
        /// </summary>
        private void ButtonSeasonBypass_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //bypass
            m_sFocusCtrlSeason = ButtonSeasonBypass.Name;
            short nFromDay = 0;
            short nFromMonth = 0;
            short nToDay = 0;
            short nToMonth = 0;
            // This is a reference comparison, so only the idle brush instance counts as off.
            if (ButtonSeasonBypass.Fill == m_brushControlColorIdleSeasonButton)
            {
                nFromDay = 1;
                nFromMonth = 1;
                nToDay = 31;
                nToMonth = 12;
                ButtonSeasonBypass.Fill = m_brushControlColorFocusSeasonButton;
                labelBypassOFF_From_Day_Set.Content = string.Format("{0}", nFromDay);
                labelBypassOFF_From_Month_Set.Content = string.Format("{0}", nFromMonth);
                labelBypassOFF_To_Day_Set.Content = string.Format("{0}", nToDay);
                labelBypassOFF_To_Month_Set.Content = string.Format("{0}", nToMonth);
            }
            else
            {
                ButtonSeasonBypass.Fill = m_brushControlColorIdleSeasonButton;
                labelBypassOFF_From_Day_Set.Content = "";
                labelBypassOFF_From_Month_Set.Content = "";
                labelBypassOFF_To_Day_Set.Content = "";
                labelBypassOFF_To_Month_Set.Content = "";
            }
            m_nUpdate = 40;
            m_dataTAC.SetSeasonPeriod(DataTAC.SEASON_FEATURE.BYPASS, nFromDay, nFromMonth, nToDay, nToMonth);
        }



        /// <summary>
        /// Steps the season field named by m_sFocusCtrlSeason up when bDreaseOrIncrease is true and
        /// down when it is false. All twelve period labels are parsed first. Then only the matching
        /// branch changes one of its feature's four values, sends the whole period and rewrites
        /// that one label.
        /// </summary>
        private void UpdateSeasonPeriod(bool bDreaseOrIncrease)
        {
            m_nUpdate = 40;

            //bypass
            short nIsOnBypass = 0;
            short nIsOnBypassFromDay = 0;
            short nIsOnBypassFromMonth = 0;
            short nIsOnBypassToDay = 0;
            short nIsOnBypassToMonth = 0;
            // Each label is parsed in its own try, so one empty label only zeroes that field and
            // the other three keep their values.
            try
            {
                nIsOnBypassFromDay = System.Convert.ToInt16(labelBypassOFF_From_Day_Set.Content.ToString());
            }
            catch (FormatException fe)
            {
                // An empty label, as left when the feature is turned off, makes Convert.ToInt16
                // throw FormatException, and it is read here as 0.
                nIsOnBypassFromDay = 0;
            }
            try
            {
                // The From month of bypass is parsed separately, and it falls back to 0 on its own
                // if its label is empty.
                nIsOnBypassFromMonth = System.Convert.ToInt16(labelBypassOFF_From_Month_Set.Content.ToString());
            }
            catch (FormatException fe)
            {
                nIsOnBypassFromMonth = 0;
            }
            try
            {
                nIsOnBypassToDay = System.Convert.ToInt16(labelBypassOFF_To_Day_Set.Content.ToString());
            }
            catch (FormatException fe)
            {
                nIsOnBypassToDay = 0;
            }
            try
            {
                nIsOnBypassToMonth = System.Convert.ToInt16(labelBypassOFF_To_Month_Set.Content.ToString());
            }
            catch (FormatException fe)
            {
                nIsOnBypassToMonth = 0;
            }
            //heat
            short nIsOnHeat = 0;
            short nIsOnHeatFromDay = 0;
            short nIsOnHeatFromMonth = 0;
            short nIsOnHeatToDay = 0;
            short nIsOnHeatToMonth = 0;
            try
            {
                // The heat labels are parsed the same way, with each field zeroed on its own when
                // its text is not a number.
                nIsOnHeatFromDay = System.Convert.ToInt16(labelHeatOFF_From_Day_Set.Content.ToString());
            }
            catch (FormatException fe)
            {
                nIsOnHeatFromDay = 0;
            }
            try
            {
                nIsOnHeatFromMonth = System.Convert.ToInt16(labelHeatOFF_From_Month_Set.Content.ToString());
            }
            catch (FormatException fe)
            {
                nIsOnHeatFromMonth = 0;
            }
            try
            {
                nIsOnHeatToDay = System.Convert.ToInt16(labelHeatOFF_To_Day_Set.Content.ToString());
            }
            catch (FormatException fe)
            {
                nIsOnHeatToDay = 0;
            }
            try
            {
                nIsOnHeatToMonth = System.Convert.ToInt16(labelHeatOFF_To_Month_Set.Content.ToString());
            }
            catch (FormatException fe)
            {
                nIsOnHeatToMonth = 0;
            }
            //cool
            short nIsOnCool = 0;
            short nIsOnCoolFromDay = 0;
            short nIsOnCoolFromMonth = 0;
            short nIsOnCoolToDay = 0;
            short nIsOnCoolToMonth = 0;
            try
            {
                // The cool labels are parsed the same way, with each field zeroed on its own when
                // its text is not a number.
                nIsOnCoolFromDay = System.Convert.ToInt16(labelCoolOFF_From_Day_Set.Content.ToString());
            }
            catch (FormatException fe)
            {
                nIsOnCoolFromDay = 0;
            }
            try
            {
                nIsOnCoolFromMonth = System.Convert.ToInt16(labelCoolOFF_From_Month_Set.Content.ToString());
            }
            catch (FormatException fe)
            {
                nIsOnCoolFromMonth = 0;
            }
            try
            {
                nIsOnCoolToDay = System.Convert.ToInt16(labelCoolOFF_To_Day_Set.Content.ToString());
            }
            catch (FormatException fe)
            {
                nIsOnCoolToDay = 0;
            }
            try
            {
                nIsOnCoolToMonth = System.Convert.ToInt16(labelCoolOFF_To_Month_Set.Content.ToString());
            }
            catch (FormatException fe)
            {
                nIsOnCoolToMonth = 0;
            }
            // At most one branch of this chain runs. If the focus holds none of the twelve field
            // names, for example a season button Name set by its toggle handler, then nothing is
            // sent and no label changes.
            if (m_sFocusCtrlSeason == rectangleSeasonBypass_From_Day.Name)
            {
                // All four values of the feature are copied so the unchanged ones can be sent
                // again together with the stepped one.
                short val = nIsOnBypassFromDay;
                short val1 = nIsOnBypassFromMonth;
                short val2 = nIsOnBypassToDay;
                short val3 = nIsOnBypassToMonth;

                if (!bDreaseOrIncrease)
                {
                    // When decreasing, day 1 wraps to 31 and any other day drops by one. For
                    // example, 1 gives 31 and 15 gives 14.
                    val = (val == 1 ? (short)31 : ((short)(val - 1)));
                }
                else
                {
                    // When increasing, the day goes up by one modulo 32, and Math.Max lifts a 0
                    // result to 1. So 31 becomes 32 % 32 = 0, which becomes 1, while 15 becomes
                    // 16.
                    val = Math.Max((short)1, (short)((val + 1) % 32));
                }
                // The whole From/To period is sent at once, so SetSeasonPeriod always receives a
                // complete period for one feature.
                m_dataTAC.SetSeasonPeriod(DataTAC.SEASON_FEATURE.BYPASS, val, val1, val2, val3);
                // Only the label of the stepped field is rewritten. The other three already show
                // the values that were just sent.
                labelBypassOFF_From_Day_Set.Content = string.Format("{0}", val);
            }
            else 
                if (m_sFocusCtrlSeason == rectangleSeasonBypass_From_Month.Name)
                {
                    short val = nIsOnBypassFromDay;
                    short val1 = nIsOnBypassFromMonth;
                    short val2 = nIsOnBypassToDay;
                    short val3 = nIsOnBypassToMonth;

                    if (!bDreaseOrIncrease)
                    {
                        // When decreasing, month 1 wraps to 12 and any other month drops by one.
                        val1 = (val1 == 1 ? (short)12 : ((short)(val1 - 1)));
                    }
                    else
                    {
                        // When increasing, the month goes up by one modulo 13, with 0 lifted to 1.
                        // For example, 12 becomes 13 % 13 = 0, which becomes 1, and 6 becomes 7.
                        val1 = Math.Max((short)1, (short)((val1 + 1) % 13));
                    }
                    m_dataTAC.SetSeasonPeriod(DataTAC.SEASON_FEATURE.BYPASS, val, val1, val2, val3);
                        labelBypassOFF_From_Month_Set.Content = string.Format("{0}", val1);
                    }
                    else if (m_sFocusCtrlSeason == rectangleSeasonHeat_From_Day.Name)
                        {
                        // The heat From-day branch uses the same day wrap, 1 to 31 and back, with
                        // the heat values.
                        short val = nIsOnHeatFromDay;
                        short val1 = nIsOnHeatFromMonth;
                        short val2 = nIsOnHeatToDay;
                        short val3 = nIsOnHeatToMonth;

                            if (!bDreaseOrIncrease)
                            {
                                val = (val == 1 ? (short)31 : ((short)(val - 1)));
                            }
                            else
                            {
                                val = Math.Max((short)1, (short)((val + 1) % 32));
                            }
                        m_dataTAC.SetSeasonPeriod(DataTAC.SEASON_FEATURE.HEATING, val, val1, val2, val3);
                        labelHeatOFF_From_Day_Set.Content = string.Format("{0}", val);
                        }
                        else if (m_sFocusCtrlSeason == rectangleSeasonHeat_From_Month.Name)
                            {
                            // The heat From-month branch uses the month wrap, 1 to 12 and back.
                            short val = nIsOnHeatFromDay;
                            short val1 = nIsOnHeatFromMonth;
                            short val2 = nIsOnHeatToDay;
                            short val3 = nIsOnHeatToMonth;

                            if (!bDreaseOrIncrease)
                            {
                                val1 = (val1 == 1 ? (short)12 : ((short)(val1 - 1)));
                            }
                            else
                            {
                                val1 = Math.Max((short)1, (short)((val1 + 1) % 13));
                            }
                            m_dataTAC.SetSeasonPeriod(DataTAC.SEASON_FEATURE.HEATING, val, val1, val2, val3);
                            labelHeatOFF_From_Month_Set.Content = string.Format("{0}", val1);
                    }
                    else if (m_sFocusCtrlSeason == rectangleSeasonCool_From_Day.Name)
                            {
                                // The cool From-day branch uses the same 1 to 31 day cycle.
                                short val = nIsOnCoolFromDay;
                                short val1 = nIsOnCoolFromMonth;
                                short val2 = nIsOnCoolToDay;
                                short val3 = nIsOnCoolToMonth;

                                if (!bDreaseOrIncrease)
                                {
                                    val = (val == 1 ? (short)31 : ((short)(val - 1)));
                                }
                                else
                                {
                                    val = Math.Max((short)1, (short)((val + 1) % 32));
                                }
                                m_dataTAC.SetSeasonPeriod(DataTAC.SEASON_FEATURE.COOLING, val, val1, val2, val3);
                                labelCoolOFF_From_Day_Set.Content = string.Format("{0}", val);
                            }
                            else if (m_sFocusCtrlSeason == rectangleSeasonCool_From_Month.Name)
                                {
                                // The cool From-month branch uses the same 1 to 12 month cycle.
                                short val = nIsOnCoolFromDay;
                                short val1 = nIsOnCoolFromMonth;
                                short val2 = nIsOnCoolToDay;
                                short val3 = nIsOnCoolToMonth;

                                    if (!bDreaseOrIncrease)
                                    {
                                        val1 = (val1 == 1 ? (short)12 : ((short)(val1 - 1)));
                                    }
                                    else
                                    {
                                        val1 = Math.Max((short)1, (short)((val1 + 1) % 13));
                                    }
                                    m_dataTAC.SetSeasonPeriod(DataTAC.SEASON_FEATURE.COOLING, val, val1, val2, val3);
                                    labelCoolOFF_From_Month_Set.Content = string.Format("{0}", val1);
                                }
                                else if (m_sFocusCtrlSeason == rectangleSeasonBypass_To_Day.Name)
                                    {
                                        // In the To-day branches, val2 is the field that is
                                        // stepped, while val and val1 keep the From values they
                                        // were read with.
                                        short val = nIsOnBypassFromDay;
                                        short val1 = nIsOnBypassFromMonth;
                                        short val2 = nIsOnBypassToDay;
                                        short val3 = nIsOnBypassToMonth;



                                        if (!bDreaseOrIncrease)
                                        {
                                            // Decreasing To-day wraps 1 to 31, like the From-day
                                            // fields.
                                            val2 = (val2 == 1 ? (short)31 : ((short)(val2 - 1)));
                                        }
                                        else
                                        {
                                            val2 = Math.Max((short)1, (short)((val2 + 1) % 32));
                                        }
                                        m_dataTAC.SetSeasonPeriod(DataTAC.SEASON_FEATURE.BYPASS, val, val1, val2, val3);
                                        labelBypassOFF_To_Day_Set.Content = string.Format("{0}", val2);
                                    }
                                    else if (m_sFocusCtrlSeason == rectangleSeasonBypass_To_Month.Name)
                                    {
                                        // In the To-month branches, val3 is the field that is
                                        // stepped on the same 1 to 12 cycle.
                                        short val = nIsOnBypassFromDay;
                                        short val1 = nIsOnBypassFromMonth;
                                        short val2 = nIsOnBypassToDay;
                                        short val3 = nIsOnBypassToMonth;
                                        if (!bDreaseOrIncrease)
                                        {
                                            val3 = (val3 == 1 ? (short)12 : ((short)(val3 - 1)));
                                        }
                                        else
                                        {
                                            // Increasing month 12 gives 13 % 13 = 0, and Math.Max
                                            // raises that to 1.
                                            val3 = Math.Max((short)1, (short)((val3 + 1) % 13));
                                        }
                                        m_dataTAC.SetSeasonPeriod(DataTAC.SEASON_FEATURE.BYPASS, val, val1, val2, val3);
                                        labelBypassOFF_To_Month_Set.Content = string.Format("{0}", val3);
                                    }
                                    else if (m_sFocusCtrlSeason == rectangleSeasonHeat_To_Day.Name)
                                        {
                                        // The heat To-day branch steps val2 and sends it with the
                                        // three unchanged heat values.
                                        short val = nIsOnHeatFromDay;
                                        short val1 = nIsOnHeatFromMonth;
                                        short val2 = nIsOnHeatToDay;
                                        short val3 = nIsOnHeatToMonth;


                                        if (!bDreaseOrIncrease)
                                        {
                                            val2 = (val2 == 1 ? (short)31 : ((short)(val2 - 1)));
                                        }
                                        else
                                        {
                                            val2 = Math.Max((short)1, (short)((val2 + 1) % 32));
                                        }
                                        m_dataTAC.SetSeasonPeriod(DataTAC.SEASON_FEATURE.HEATING, val, val1, val2, val3);
                                        labelHeatOFF_To_Day_Set.Content = string.Format("{0}", val2);
                                    }
                                    else if (m_sFocusCtrlSeason == rectangleSeasonHeat_To_Month.Name)
                                        {
                                        // The heat To-month branch steps val3 and sends it with
                                        // the three unchanged heat values.
                                        short val = nIsOnHeatFromDay;
                                        short val1 = nIsOnHeatFromMonth;
                                        short val2 = nIsOnHeatToDay;
                                        short val3 = nIsOnHeatToMonth;
                                        if (!bDreaseOrIncrease)
                                        {
                                            val3 = (val3 == 1 ? (short)12 : ((short)(val3 - 1)));
                                        }
                                        else
                                        {
                                            val3 = Math.Max((short)1, (short)((val3 + 1) % 13));
                                        }
                                        m_dataTAC.SetSeasonPeriod(DataTAC.SEASON_FEATURE.HEATING, val, val1, val2, val3);
                                        labelHeatOFF_To_Month_Set.Content = string.Format("{0}", val3);
                                    }
                                    else if (m_sFocusCtrlSeason == rectangleSeasonCool_To_Day.Name)
                                            {
                                            // The cool To-day branch steps val2 on the 1 to 31
                                            // cycle.
                                            short val = nIsOnCoolFromDay;
                                            short val1 = nIsOnCoolFromMonth;
                                            short val2 = nIsOnCoolToDay;
                                            short val3 = nIsOnCoolToMonth;
                                            if (!bDreaseOrIncrease)
                                            {
                                                val2 = (val2 == 1 ? (short)31 : ((short)(val2 - 1)));
                                            }

                                            else
                                            {
                                                val2 = Math.Max((short)1, (short)((val2 + 1) % 32));
                                            }
                                            m_dataTAC.SetSeasonPeriod(DataTAC.SEASON_FEATURE.COOLING, val, val1, val2, val3);
                                            labelCoolOFF_To_Day_Set.Content = string.Format("{0}", val2);
                                        }
                                else if (m_sFocusCtrlSeason == rectangleSeasonCool_To_Month.Name)
                                {
                                    // The cool To-month branch steps val3 on the 1 to 12 cycle. It
                                    // is the last of the twelve focus names tested.
                                    short val = nIsOnCoolFromDay;
                                    short val1 = nIsOnCoolFromMonth;
                                    short val2 = nIsOnCoolToDay;
                                    short val3 = nIsOnCoolToMonth;
                                    if (!bDreaseOrIncrease)
                                    {
                                        val3 = (val3 == 1 ? (short)12 : ((short)(val3 - 1)));
                                    }
                                    else
                                    {
                                        val3 = Math.Max((short)1, (short)((val3 + 1) % 13));
                                    }
                                    m_dataTAC.SetSeasonPeriod(DataTAC.SEASON_FEATURE.COOLING, val, val1, val2, val3);
                                    labelCoolOFF_To_Month_Set.Content = string.Format("{0}", val3);
                                }
        }

        /// <summary>
        /// Steps the date or time field named by m_sFocusCtrlDateTime, forward when
        /// bDreaseOrIncrease is true and backward when it is false. It sends the new value to the
        /// matching m_dataTAC setter and then shows it in that field's label.
        /// </summary>
        private void UpdateDateTime(bool bDreaseOrIncrease)
        {
            m_nUpdate = 40;
            // The focus string set by the RectangleSet* handlers picks the field. With any other
            // focus, only m_nUpdate changes.
            if (m_sFocusCtrlDateTime == rectangleSetHour.Name)
            {
                // Convert.ToInt16 is given the label Content object directly. Unlike the season
                // parsing, no FormatException fallback surrounds it here.
                short val = System.Convert.ToInt16(labelSetHour.Content);
                if (!bDreaseOrIncrease)
                {
                    // When decreasing, hour 0 wraps to 23. For example, 0 gives 23 and 10 gives 9.
                    val = (val == 0 ? (short)23 : ((short)(val - 1)));
                }

                else
                {
                    // When increasing, the hour goes up by one modulo 24, so 23 becomes 0. Hours
                    // run 0 to 23, so no lower clamp is needed.
                    val = (short)((val + 1) % 24);
                }
                m_dataTAC.SetTimeHourCB(val);
                labelSetHour.Content = string.Format("{0}", val);
            }
            else if (m_sFocusCtrlDateTime == rectangleSetMinute.Name)
            {
                short val = System.Convert.ToInt16(labelSetMinute.Content);
                if (!bDreaseOrIncrease)
                {
                    // When decreasing, minute 0 wraps to 59.
                    val = (val == 0 ? (short)59 : ((short)(val - 1)));
                }

                else
                {
                    // When increasing, the minute goes up by one modulo 60, so 59 becomes 0.
                    val = (short)((val + 1) % 60);
                }
                m_dataTAC.SetTimeMinuteCB(val);
                labelSetMinute.Content = string.Format("{0}", val);
            }
            else if (m_sFocusCtrlDateTime == rectangleSetDay.Name)
            {
                short val = System.Convert.ToInt16(labelSetDay.Content);
                if (!bDreaseOrIncrease)
                {
                    // Days run from 1 to 31 without regard to the month, so decreasing day 1 gives
                    // 31.
                    val = (val == 1 ? (short)31 : ((short)(val - 1)));
                }

                else
                {
                    // The same modulo-and-Max step as the season days: 31 becomes 0, which becomes
                    // 1.
                    val = Math.Max((short)1, (short)((val + 1) % 32));
                }
                m_dataTAC.SetTimeDayCB(val);
                labelSetDay.Content = string.Format("{0}", val);
            }
            else if (m_sFocusCtrlDateTime == rectangleSetMonth.Name)
            {
                short val = System.Convert.ToInt16(labelSetMonth.Content);
                if (!bDreaseOrIncrease)
                {
                    // When decreasing, month 1 wraps to 12.
                    val = (val == 1 ? (short)12 : ((short)(val - 1)));
                }
                else
                {
                    // When increasing, month 12 gives 13 % 13 = 0, which becomes 1.
                    val = Math.Max((short)1, (short)((val + 1) % 13));
                }
                m_dataTAC.SetTimeMonthCB(val);
                labelSetMonth.Content = string.Format("{0}", val);
            }
            else if (m_sFocusCtrlDateTime == rectangleSetYear.Name)
            {
                // The year only moves by one in either direction and has no wrap or limit. The
                // label is parsed again inside each arm of the conditional.
                short val = (bDreaseOrIncrease ? (short)(System.Convert.ToInt16(labelSetYear.Content) + 1) : (short)(System.Convert.ToInt16(labelSetYear.Content) - 1));
                m_dataTAC.SetTimeYearCB(val);
                labelSetYear.Content = string.Format("{0}", val);
            }
        }
        

        /// <summary>
        /// The season UP control steps the focused season field forward.
        /// </summary>
        private void rectangleSeason_UP_Click(object sender, RoutedEventArgs e)
        {
            UpdateSeasonPeriod(true);
        }

        /// <summary>
        /// The season DOWN control steps the focused season field backward.
        /// </summary>
        private void rectangleSeason_DOWN_Click(object sender, RoutedEventArgs e)
        {
            UpdateSeasonPeriod(false);
        }

        /// <summary>
        /// Each season field handler first checks whether its feature is on. It then makes that
        /// field the focus and calls ShowSeasonManager.
        /// </summary>
        private void rectangleSeasonBypass_From_Day_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The handler returns while the bypass button still holds the idle brush instance. So
            // a field of a feature that is off never becomes the focus that UpdateSeasonPeriod
            // steps.
            if (ButtonSeasonBypass.Fill == m_brushControlColorIdleSeasonButton)
                return;
            m_sFocusCtrlSeason = rectangleSeasonBypass_From_Day.Name; 
            m_nUpdate = 40;
            ShowSeasonManager(true);
        }
        /// <summary>
        /// The same guard and focus step for the bypass To-day field.
        /// </summary>
        private void rectangleSeasonBypass_To_Day_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ButtonSeasonBypass.Fill == m_brushControlColorIdleSeasonButton)
                return;
            m_sFocusCtrlSeason = rectangleSeasonBypass_To_Day.Name;
            m_nUpdate = 40;
            ShowSeasonManager(true);
        }

        /// <summary>
        /// The same guard for the bypass From-month field.
        /// </summary>
        private void rectangleSeasonBypass_From_Month_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ButtonSeasonBypass.Fill == m_brushControlColorIdleSeasonButton)
                return;
            m_sFocusCtrlSeason = rectangleSeasonBypass_From_Month.Name;
            m_nUpdate = 40;
            ShowSeasonManager(true);
        }

        private void rectangleSeasonBypass_To_Month_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // This uses the same reference check against the idle brush before the To-month field
            // can take focus.
            if (ButtonSeasonBypass.Fill == m_brushControlColorIdleSeasonButton)
                return;
            m_sFocusCtrlSeason = rectangleSeasonBypass_To_Month.Name;
            m_nUpdate = 40;
            ShowSeasonManager(true);
        }

        /// <summary>
        /// The heat fields are guarded by ButtonSeasonHeat, so they depend only on the heating
        /// toggle.
        /// </summary>
        private void rectangleSeasonHeat_From_Day_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ButtonSeasonHeat.Fill == m_brushControlColorIdleSeasonButton)
                return;
            m_sFocusCtrlSeason = rectangleSeasonHeat_From_Day.Name; 
            m_nUpdate = 40;
            ShowSeasonManager(true);
        }

        private void rectangleSeasonHeat_From_Month_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ButtonSeasonHeat.Fill == m_brushControlColorIdleSeasonButton)
                return;
            m_sFocusCtrlSeason = rectangleSeasonHeat_From_Month.Name; 
            m_nUpdate = 40;
            ShowSeasonManager(true);
        }

        private void rectangleSeasonHeat_To_Day_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ButtonSeasonHeat.Fill == m_brushControlColorIdleSeasonButton)
                return;
            m_sFocusCtrlSeason = rectangleSeasonHeat_To_Day.Name; 
            m_nUpdate = 40;
            ShowSeasonManager(true);
        }

        private void rectangleSeasonHeat_To_Month_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ButtonSeasonHeat.Fill == m_brushControlColorIdleSeasonButton)
                return;
            m_sFocusCtrlSeason = rectangleSeasonHeat_To_Month.Name;
            m_nUpdate = 40;
            ShowSeasonManager(true);
        }

        /// <summary>
        /// The cool fields are guarded by ButtonSeasonCool in the same way.
        /// </summary>
        private void rectangleSeasonCool_From_Day_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ButtonSeasonCool.Fill == m_brushControlColorIdleSeasonButton)
                return;
            m_sFocusCtrlSeason = rectangleSeasonCool_From_Day.Name;
            m_nUpdate = 40;
            ShowSeasonManager(true);
        }

        private void rectangleSeasonCool_From_Month_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ButtonSeasonCool.Fill == m_brushControlColorIdleSeasonButton)
                return;
            m_sFocusCtrlSeason = rectangleSeasonCool_From_Month.Name;
            m_nUpdate = 40;
            ShowSeasonManager(true);
        }

        private void rectangleSeasonCool_To_Day_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ButtonSeasonCool.Fill == m_brushControlColorIdleSeasonButton)
                return;
            m_sFocusCtrlSeason = rectangleSeasonCool_To_Day.Name;
            m_nUpdate = 40;
            ShowSeasonManager(true);
        }

        private void rectangleSeasonCool_To_Month_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ButtonSeasonCool.Fill == m_brushControlColorIdleSeasonButton)
                return;
            m_sFocusCtrlSeason = rectangleSeasonCool_To_Month.Name;
            m_nUpdate = 40;
            ShowSeasonManager(true);
        }

        /// <summary>
        /// The date and time fields have no on/off guard, so a click always moves the focus and
        /// calls ShowDateTime.
        /// </summary>
        private void RectangleSetHour_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_sFocusCtrlDateTime = rectangleSetHour.Name;
            m_nUpdate = 40;
            ShowDateTime(true);
        }

        private void RectangleSetMinute_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_sFocusCtrlDateTime = rectangleSetMinute.Name;
            m_nUpdate = 40;
            ShowDateTime(true);
        }

        private void RectangleSetDay_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_sFocusCtrlDateTime = rectangleSetDay.Name;
            m_nUpdate = 40;
            ShowDateTime(true);
        }

        private void RectangleSetMonth_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_sFocusCtrlDateTime = rectangleSetMonth.Name;
            m_nUpdate = 40;
            ShowDateTime(true);
        }

        /// <summary>
        /// The year field takes focus the same way. Its steps in UpdateDateTime are plus or minus
        /// one with no wrap.
        /// </summary>
        private void RectangleSetYear_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_sFocusCtrlDateTime = rectangleSetYear.Name;
            m_nUpdate = 40;
            ShowDateTime(true);
        }


        /// <summary>
        /// The plus control steps the focused date or time field forward.
        /// </summary>
        private void timeDatePus_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UpdateDateTime(true);
        }

        /// <summary>
        /// The minus control steps it backward.
        /// </summary>
        private void timeDateMinus_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UpdateDateTime(false);
        }

        /// <summary>
        /// The five setup buttons edit the rows at offsets 0 to 4 from m_nIndexParToShow, the index
        /// of the first row shown.
        /// </summary>
        private void ButtonSetup1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            EditParameter(m_nIndexParToShow);
        }
        private void ButtonSetup2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A short plus an int is an int, so the sum is cast back to short for EditParameter.
            EditParameter((short)(m_nIndexParToShow+1));
        }
        private void ButtonSetup3_MouseDown(object sender, MouseButtonEventArgs e)
        {
            EditParameter((short)(m_nIndexParToShow + 2));
        }
        private void ButtonSetup4_MouseDown(object sender, MouseButtonEventArgs e)
        {
            EditParameter((short)(m_nIndexParToShow + 3));
        }
        private void ButtonSetup5_MouseDown(object sender, MouseButtonEventArgs e)
        {
            EditParameter((short)(m_nIndexParToShow + 4));
        }

        /// <summary>
        /// Opens the right editor for one entry of m_arParToShow, based on its TYPE. Entries with a
        /// TYPE not handled here do nothing.
        /// </summary>
        private void EditParameter(short nIndexToEdit)
        {
            // The index is checked only against Count. A button for a row past the end of the list
            // does nothing.
            if (nIndexToEdit >= m_arParToShow.Count)
                return;
            // A sub-menu entry opens a nested settings view, given its SETUP_TYPE and its name
            // text ID.
            if (m_arParToShow[nIndexToEdit].TYPE == ShowDataTAC.PARAMETER_TYPE.SUB_MENU)
            {
                ShowSettings(m_arParToShow[nIndexToEdit].SETUP_TYPE, m_arParToShow[nIndexToEdit].GetNameTextID());
            }
            else if (m_arParToShow[nIndexToEdit].TYPE == ShowDataTAC.PARAMETER_TYPE.DISCRETE)
            {
                // A discrete entry opens the select view. The select handlers below page through
                // it and pick values in it.
                ShowSettingsSelect(m_arParToShow[nIndexToEdit]);
            }
            else if (m_arParToShow[nIndexToEdit].TYPE == ShowDataTAC.PARAMETER_TYPE.VALUE
                || m_arParToShow[nIndexToEdit].TYPE == ShowDataTAC.PARAMETER_TYPE.IP
                || m_arParToShow[nIndexToEdit].TYPE == ShowDataTAC.PARAMETER_TYPE.TEXT)
            {
                // VALUE, IP and TEXT entries all share the free-text edit view.
                ShowSettingsEdit(m_arParToShow[nIndexToEdit]);
            }
            else if (m_arParToShow[nIndexToEdit].TYPE == ShowDataTAC.PARAMETER_TYPE.AUTORESET)
            {
                // Discovery runs only when m_modbus exists. If it is null, a discover entry falls
                // through to the confirmation popup below.
                if (m_arParToShow[nIndexToEdit].GetNameTextID() == "APP_S_COM_DISCOVER" && m_dataTAC.m_modbus != null)
                {
                    FormDiscover fdiscover = new FormDiscover(m_dataTAC.m_modbus, m_arParToShow[nIndexToEdit].DESCRIPTION_TEXT);
                    // ShowDialog is modal, so RESULT is read only after the dialog has closed.
                    fdiscover.ShowDialog();
                    if (fdiscover.RESULT == 1)
                    {
                        // Only a RESULT of 1 stores the chosen IP under APP_S_COM_HOST_ADDRESS.
                        ShowDataTAC.SetInternalValue("APP_S_COM_HOST_ADDRESS", fdiscover.GetSelectedIP());
                    }
                }
                else
                {
                    // Every other autoreset entry asks for confirmation first, using its
                    // DESCRIPTION_TEXT.
                    PopupBox popup = new PopupBox(m_arParToShow[nIndexToEdit].DESCRIPTION_TEXT);
                    popup.ShowDialog();
                    if (popup.RESULT == 1)
                    {
                        //send autoreset command
                        List<KeyValuePair<string, ushort>> arV = m_arParToShow[nIndexToEdit].GetDiscreteValues();
                        // The command is sent only when the entry has exactly one discrete value.
                        // With zero or several values, nothing happens after confirmation.
                        if (arV.Count == 1)
                        {
                            if (m_arParToShow[nIndexToEdit].GetNameTextID() == "APP_S_COM_RESTART")
                            {
                                // The configuration is saved before EndCom and LoadConfig. So the
                                // reload runs only after Config.xml in m_sDirApp has been written.
                                SaveDoc(m_sDirApp + "\\" + "Config.xml");
                                m_dataTAC.EndCom();
                                LoadConfig();
                            }
                            else
                            {
                                // The entry's single discrete value becomes the editing value, and
                                // UpdateValueFromEditing then applies it.
                                m_arParToShow[nIndexToEdit].EDITING_VALUE = arV[0].Value;
                                m_arParToShow[nIndexToEdit].UpdateValueFromEditing();
                            }
                        }
                    }
                }

            }
        }



            /// <summary>
            /// The first visible index moves up by one. No bound is applied here before
            /// ShowParameters redraws.
            /// </summary>
            private void ButtonSet_UP_Click(object sender, RoutedEventArgs e)
            {
                m_nIndexParToShow--;
                ShowParameters();
            }

            /// <summary>
            /// The first visible index moves down by one, also without a bound in this handler.
            /// </summary>
            private void ButtonSet_DOWN_Click(object sender, RoutedEventArgs e)
            {
                m_nIndexParToShow++;
                ShowParameters();
            }

            private void textBoxSetupEdit_TextChanged(object sender, TextChangedEventArgs e)
            {
                // Assigning Text raises TextChanged again when the corrected text differs. The
                // handler therefore re-enters until CorrectEditingValue returns its input
                // unchanged.
                textBoxSetupEdit.Text = m_editDataTAC.CorrectEditingValue(textBoxSetupEdit.Text);
            }

            private void ButtonSelectSet_UP_MouseDown(object sender, MouseButtonEventArgs e)
            {
                // The grid's Tag holds the current start position of the select list as a decimal
                // string. It is parsed, changed and written back as a string.
                short nCurStart = System.Convert.ToInt16(gridSelectSet_UP_DOWN.Tag.ToString());
                // The start position is never moved below 0.
                if (nCurStart > 0)
                    nCurStart--;
                gridSelectSet_UP_DOWN.Tag = string.Format("{0}", nCurStart);
                ShowSettingsSelectVisible();
            }

            private void ButtonSelectSet_DOWN_MouseDown(object sender, MouseButtonEventArgs e)
            {
                short nCurStart = System.Convert.ToInt16(gridSelectSet_UP_DOWN.Tag.ToString());
                // Each start step counts as two entries, and the position advances only while more
                // than four entries remain. For example, with 7 values: start 0 gives 7 > 4, so 1;
                // start 1 gives 5 > 4, so 2; start 2 gives 3, so it stays at 2.
                if (m_editDataTAC.GetDiscreteValues().Count - nCurStart * 2 > 4)
                    nCurStart++;
                gridSelectSet_UP_DOWN.Tag = string.Format("{0}", nCurStart);
                ShowSettingsSelectVisible();
            }

            private void buttonSelSet1_Click(object sender, RoutedEventArgs e)
            {
                // Each select button's Tag carries the numeric value it stands for. Clicking it
                // sets EDITING_VALUE and redraws the selection.
                m_editDataTAC.EDITING_VALUE = System.Convert.ToInt32(buttonSelSet1.Tag.ToString());
                ShowSettingsSelectVisible();
            }

            private void buttonSelSet2_Click(object sender, RoutedEventArgs e)
            {
                // The second button reads its value from its own Tag in the same way.
                m_editDataTAC.EDITING_VALUE = System.Convert.ToInt32(buttonSelSet2.Tag.ToString());
                ShowSettingsSelectVisible();
            }

            private void buttonSelSet3_Click(object sender, RoutedEventArgs e)
            {
                // The third button does the same.
                m_editDataTAC.EDITING_VALUE = System.Convert.ToInt32(buttonSelSet3.Tag.ToString());
                ShowSettingsSelectVisible();
            }

            private void buttonSelSet4_Click(object sender, RoutedEventArgs e)
            {
                // The fourth button does the same. Four buttons match the four entries that the
                // DOWN check keeps in view.
                m_editDataTAC.EDITING_VALUE = System.Convert.ToInt32(buttonSelSet4.Tag.ToString());
                ShowSettingsSelectVisible();
            }

        private void buttonMaintenance3_Click(object sender, RoutedEventArgs e)
        {
            // The second argument is read before the toggle, so it is true when the button was
            // idle. That is the state it is being switched into.
            m_dataTAC.SetMaintenancePeriod(false,buttonMaintenance3.Background == m_brushSelectButtonIdle);
            // Background swaps between the two brush instances, and the next click compares
            // against them by reference.
            buttonMaintenance3.Background = (buttonMaintenance3.Background == m_brushSelectButtonIdle ? m_brushSelectButtonFocus : m_brushSelectButtonIdle);
            // UpdateMaintenance runs after both the data call and the Background swap.
            UpdateMaintenance(true);
        }

    }
}
