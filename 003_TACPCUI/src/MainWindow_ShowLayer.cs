/*
 * Refreshes the unit's synoptic screen from the live values held by m_dataTAC. Each pass reads two
 * data groups, and reads further groups when the tick counter m_nQTickShow reaches 100 or 200. It
 * then pauses m_timerShowSynoptic and checks a chain of configuration getters. Only when all of
 * them succeed does it set the title, pick the PX or RX drawing, mirror it for the layout, and set
 * visibility, position and text for every component before refreshing the alarm list. The timer is
 * re-enabled at the end whether or not the drawing was updated.
 */
using System;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using DataTACLib;
using TAC_PC_UI.Properties;

namespace TAC_PC_UI
{
    partial class MainWindow
    {
        /// <summary>
        /// Called once per refresh pass. It uses the fields m_nQTickShow, m_nIndexTS, m_nIndexDay
        /// and m_bRightLayout, which carry state from one pass to the next.
        /// </summary>
        private void ShowSynoptic()
        {
            // The screen number passed on is the SynopticPX Tag parsed as a 16-bit integer, so the
            // Tag must hold a numeric string or Convert.ToInt16 throws before anything is read.
            HideOtherScreens(Convert.ToInt16(SynopticPX.Tag.ToString()), "", "");

            // The ST and IO groups are re-read on every pass. The slower groups below are read
            // only when the tick counter hits one exact value.
            m_dataTAC.ReadGroupST(true);
            m_dataTAC.ReadGroupIO(true);

            // When the counter is exactly 100, the AS, BS, CL and PS groups are refreshed once in
            // this pass.
            if (m_nQTickShow == 100)
            {
                m_dataTAC.ReadGroupAS(true);
                m_dataTAC.ReadGroupBS(true);
                m_dataTAC.ReadGroupCL(true);
                m_dataTAC.ReadGroupPS(true);
            }

            // When the counter is exactly 200, one TS block is read, picked by the two rotating
            // indices.
            if (m_nQTickShow == 200)
            {
                m_dataTAC.ReadGroupTS(true, m_nIndexTS, m_nIndexDay);

                // The counter is set to 255 here and then incremented below, before the next pass
                // tests it again.
                m_nQTickShow = 255;

                // The indices step independently: TS cycles 0..4 and the day cycles 0..5. For
                // example, TS 4 becomes (4+1)%5 = 0 while day 4 becomes 5. The same pair therefore
                // comes back only after 30 TS reads.
                m_nIndexTS=(short)((m_nIndexTS+1)%5);
                m_nIndexDay=(short)((m_nIndexDay+1)%6);
            }

            // This runs on every pass, including the one that just set the counter to 255.
            m_nQTickShow++;

            HomeBar.Visibility = System.Windows.Visibility.Visible;

            // The timer is switched off while the screen is rebuilt. It is switched back on at the
            // end whichever branch is taken.
            m_timerShowSynoptic.IsEnabled = false;

            // These defaults are only used as ref targets. What counts for drawing is the values
            // written by the getters in the condition below.
            short nLayout=0, nQFan=2;
            double dSP_BypassT=0;
            bool bPost=false, bPostCooler=false, bFlat=false, bEBA=false, bEBA_REV=false, bEBA_COOL=false, bKWext=false, bKWext10=false;
            String sUnitFlow = "";

            // The && chain short-circuits, so the getters run in order and the first one returning
            // false skips the remaining reads and every UI update. The controls then keep their
            // previous state. The fan setpoints for fans 1 and 3 must also be non-negative, and
            // GetInfoFeedback must report true.
            if (m_dataTAC.GetLayout(ref nLayout) && m_dataTAC.GetFreecoolingT(ref dSP_BypassT)
                && m_dataTAC.HasPostheater(ref bPost) && m_dataTAC.HasPostcooler(ref bPostCooler) && m_dataTAC.GetFlowUnit(ref sUnitFlow)
                && m_dataTAC.IsFlat(ref bFlat) && m_dataTAC.HasEBA(ref bEBA) && m_dataTAC.HasEBA_REV(ref bEBA_REV) && m_dataTAC.HasEBA_COOL(ref bEBA_COOL)
                && m_dataTAC.HasKWext(ref bKWext) && m_dataTAC.HasKWext10(ref bKWext10) && (m_dataTAC.GetInfoFeedback() == true)
                && (m_dataTAC.GetSetpointFan(1) >= 0) && (m_dataTAC.GetSetpointFan(3) >= 0))
            {
                // Fan 1 and fan 3 values go into nFlow and its siblings. The fan 2 and fan 4
                // values go into the "2" variables, which stay 0 unless there are more than two
                // fans.
                short nFan=0, nFlow=0, nFa=0, nFb=0, nFc=0, nFlow2=0, nFa2=0, nFb2=0, nFc2=0;

                /// TITLE
                if (m_dataTAC.GetPVTStatus() > 0) labelTitle.Content = TAC_PC_UI.Properties.Resources.FO_POSTHEAT_PV;
                else
                {
                    // A positive PVT status overrides the comfort mode in the title. Otherwise
                    // each comfort value maps to a resource text, and OFF clears the title.
                    DataTAC.VALUE_COMFORT comfort = m_dataTAC.GetComfortMode();
                    if (comfort == DataTAC.VALUE_COMFORT.OFF) labelTitle.Content = "";
                    else if (comfort == DataTAC.VALUE_COMFORT.HEATING) labelTitle.Content = TAC_PC_UI.Properties.Resources.ID_HEATING;
                    else if (comfort == DataTAC.VALUE_COMFORT.COOLING) labelTitle.Content = TAC_PC_UI.Properties.Resources.ID_COOLING;
                    else if (comfort == DataTAC.VALUE_COMFORT.FREECOOLING) labelTitle.Content = TAC_PC_UI.Properties.Resources.ID_FREECOOLING;
                    else if (comfort == DataTAC.VALUE_COMFORT.FREE_COOLING) labelTitle.Content = TAC_PC_UI.Properties.Resources.ID_COOLING + " - " + TAC_PC_UI.Properties.Resources.ID_FREECOOLING;
                }

                // The title and clock are refreshed before the drawing so they update even if
                // later layout values are still zero.
                ShowTime(true, true);

                // Any layout code other than 2 is treated as the right-hand layout. Only 2 mirrors
                // the drawing.
                m_bRightLayout=(nLayout!=2);

                // Exactly one of the two drawings is visible, chosen by the RX flag. Each control
                // below has a PX and an RX twin, and the collapsed canvas hides the twin that does
                // not apply.
                SynopticPX.Visibility = m_dataTAC.RX ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                SynopticRX.Visibility = m_dataTAC.RX ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                // ScaleX -1 flips the whole canvas horizontally for the mirrored layout.
                ScaleTransformPX.ScaleX = m_bRightLayout?1:-1;
                ScaleTransformRX.ScaleX = m_bRightLayout?1:-1;

                /// BYPASS
                Bypass.Visibility = m_dataTAC.RX ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                // The bypass position is a percentage mapped linearly to an angle: 0% gives 90°,
                // 50% gives 90-45 = 45°, and 100% gives 0°.
                BypassRot.Angle = (90-90*m_dataTAC.GetBypassPos()/100);
                // When mirrored, each element is shifted by W-2L-w, where W is the canvas width, L
                // the element's Canvas.Left and w its width. That moves it to the spot it occupies
                // on the other side of the flipped canvas. Example: W=800, L=100, w=50 gives 550,
                // so the element's left edge lands at 650 = 800-100-50. The % W keeps the shift
                // inside the canvas width. The same formula is repeated for every element below.
                TranslateTransformBypass.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(Bypass)-Bypass.ActualWidth)%SynopticPX.ActualWidth);

                /// PX DAMPERS
                Damper_in_Closed.Visibility = !m_dataTAC.RX && m_dataTAC.GetCT()>0 && m_dataTAC.GetCTStatus()==0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // The damper images are drawn only when GetCT() is positive. Status 0, 1 and 2
                // select the closed, opening and open image, so at most one state is visible for
                // the in and out pair. Any other status hides all three.
                Damper_out_Closed.Visibility = !m_dataTAC.RX && m_dataTAC.GetCT()>0 && m_dataTAC.GetCTStatus()==0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformDamper_in_Closed.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(Damper_in_Closed)-Damper_in_Closed.ActualWidth)%SynopticPX.ActualWidth);
                TranslateTransformDamper_out_Closed.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(Damper_out_Closed)-Damper_out_Closed.ActualWidth)%SynopticPX.ActualWidth);

                Damper_in_Opening.Visibility = !m_dataTAC.RX && m_dataTAC.GetCT()>0 && m_dataTAC.GetCTStatus()==1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                Damper_out_Opening.Visibility = !m_dataTAC.RX && m_dataTAC.GetCT()>0 && m_dataTAC.GetCTStatus()==1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformDamper_in_Opening.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(Damper_in_Opening)-Damper_in_Opening.ActualWidth)%SynopticPX.ActualWidth);
                TranslateTransformDamper_out_Opening.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(Damper_out_Opening)-Damper_out_Opening.ActualWidth)%SynopticPX.ActualWidth);

                Damper_in_Open.Visibility = !m_dataTAC.RX && m_dataTAC.GetCT()>0 && m_dataTAC.GetCTStatus()==2 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                Damper_out_Open.Visibility = !m_dataTAC.RX && m_dataTAC.GetCT()>0 && m_dataTAC.GetCTStatus()==2 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformDamper_in_Open.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(Damper_in_Open)-Damper_in_Open.ActualWidth)%SynopticPX.ActualWidth);
                TranslateTransformDamper_out_Open.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(Damper_out_Open)-Damper_out_Open.ActualWidth)%SynopticPX.ActualWidth);

                /// RX DAMPERS
                Damper_in_Closed_RX.Visibility = m_dataTAC.RX && m_dataTAC.GetCT()>0 && m_dataTAC.GetCTStatus()==0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // This mirrors the PX damper rules but requires the RX flag, so PX and RX damper
                // images are never shown together.
                Damper_out_Closed_RX.Visibility = m_dataTAC.RX && m_dataTAC.GetCT()>0 && m_dataTAC.GetCTStatus()==0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformDamper_in_Closed_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(Damper_in_Closed_RX)-Damper_in_Closed_RX.ActualWidth)%SynopticRX.ActualWidth);
                TranslateTransformDamper_out_Closed_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(Damper_out_Closed_RX)-Damper_out_Closed_RX.ActualWidth)%SynopticRX.ActualWidth);

                Damper_in_Opening_RX.Visibility = m_dataTAC.RX && m_dataTAC.GetCT()>0 && m_dataTAC.GetCTStatus()==1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                Damper_out_Opening_RX.Visibility = m_dataTAC.RX && m_dataTAC.GetCT()>0 && m_dataTAC.GetCTStatus()==1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformDamper_in_Opening_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(Damper_in_Opening_RX)-Damper_in_Opening_RX.ActualWidth)%SynopticRX.ActualWidth);
                TranslateTransformDamper_out_Opening_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(Damper_out_Opening_RX)-Damper_out_Opening_RX.ActualWidth)%SynopticRX.ActualWidth);

                Damper_in_Open_RX.Visibility = m_dataTAC.RX && m_dataTAC.GetCT()>0 && m_dataTAC.GetCTStatus()==2 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                Damper_out_Open_RX.Visibility = m_dataTAC.RX && m_dataTAC.GetCT()>0 && m_dataTAC.GetCTStatus()==2 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformDamper_in_Open_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(Damper_in_Open_RX)-Damper_in_Open_RX.ActualWidth)%SynopticRX.ActualWidth);
                TranslateTransformDamper_out_Open_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(Damper_out_Open_RX)-Damper_out_Open_RX.ActualWidth)%SynopticRX.ActualWidth);

                /// PX TEMPERATURE
                labelT2_SP.Content = labelT2_SP_RX.Content = labelT5_SP.Content = labelT5_SP_RX.Content = labelT5_SP_RX.Content
                            = (m_dataTAC.GetComfortSetpointT()>0)?(String.Format("{0:0.0} °C", m_dataTAC.GetComfortSetpointT())) : ((m_dataTAC.GetBypassStatus()>0)?(String.Format("{0:0.0} °C", dSP_BypassT)):(""));

                // All five setpoint labels above share one text. The comfort setpoint is used if
                // positive, for example 21 gives "21.0 °C". Otherwise the freecooling temperature
                // is shown if the bypass status is positive, and otherwise the text is empty. An
                // empty text hides the label. The comfort reference then picks the T2 label for 1
                // or the T5 label for 0.
                labelT2_SP.Visibility = !m_dataTAC.RX && ((string)labelT2_SP.Content)!="" && (m_dataTAC.GetComfortReference()==1) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformLabelT2_SP.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(labelT2_SP)-labelT2_SP.ActualWidth)%SynopticPX.ActualWidth);
                labelT5_SP.Visibility = !m_dataTAC.RX && ((string)labelT5_SP.Content)!="" && (m_dataTAC.GetComfortReference()==0) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformLabelT5_SP.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(labelT5_SP)-labelT5_SP.ActualWidth)%SynopticPX.ActualWidth);

                /// RX TEMPERATURE
                labelT2_SP_RX.Visibility = m_dataTAC.RX && ((string)labelT2_SP.Content)!="" && (m_dataTAC.GetComfortReference()==1) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformlabelT2_SP_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(labelT2_SP_RX)-labelT2_SP_RX.ActualWidth)%SynopticRX.ActualWidth);
                // The RX setpoint labels test the PX labels' content. This gives the same result
                // because every setpoint label was given the same string above.
                labelT5_SP_RX.Visibility = m_dataTAC.RX && ((string)labelT5_SP.Content)!="" && (m_dataTAC.GetComfortReference()==0) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformlabelT5_SP_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(labelT5_SP_RX)-labelT5_SP_RX.ActualWidth)%SynopticRX.ActualWidth);

                // The T1 and T2 readings are always shown, with the PX or RX twin chosen by the RX
                // flag.
                labelT1.Visibility = !m_dataTAC.RX ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformLabelT1.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(labelT1)-labelT1.ActualWidth)%SynopticPX.ActualWidth);
                labelT1_RX.Visibility = m_dataTAC.RX ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformLabelT1_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(labelT1_RX)-labelT1_RX.ActualWidth)%SynopticRX.ActualWidth);
                labelT2.Visibility = !m_dataTAC.RX ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformLabelT2.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(labelT2)-labelT2.ActualWidth)%SynopticPX.ActualWidth);
                labelT2_RX.Visibility = m_dataTAC.RX ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformLabelT2_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(labelT2_RX)-labelT2_RX.ActualWidth)%SynopticRX.ActualWidth);
                // On PX, T5 appears only with a modulating bypass, a postheater or a postcooler.
                // The non-short-circuit | means HasModulatingBypass() is always called. On RX, T5
                // is always shown.
                labelT5.Visibility = !m_dataTAC.RX && (m_dataTAC.HasModulatingBypass() | bPost | bPostCooler) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformLabelT5.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(labelT5)-labelT5.ActualWidth)%SynopticPX.ActualWidth);
                labelT5_RX.Visibility = m_dataTAC.RX ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformlabelT5_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(labelT5_RX)-labelT5_RX.ActualWidth)%SynopticRX.ActualWidth);

                // The {0:0.0} format rounds to one decimal using the current culture's separator,
                // for example 20.46 becomes "20.5 °C".
                labelT1.Content = labelT1_RX.Content = String.Format("{0:0.0} °C", m_dataTAC.GetT1());
                labelT2.Content = labelT2_RX.Content = String.Format("{0:0.0} °C", m_dataTAC.GetT2());
                labelT5.Content = labelT5_RX.Content = String.Format("{0:0.0} °C", m_dataTAC.GetT5());


                /// FANS
                nFan=1; nQFan=2;
                // nQFan is reset to 2 just before this call, so if the getter leaves it untouched
                // the unit is treated as having two fans.
                m_dataTAC.GetQFans(ref nQFan);

                // Fan 1's values are read first. Only the flow is displayed, while nFa, nFb and
                // nFc are filled but not used in this method.
                m_dataTAC.GetFanInfo(nFan, ref nFlow, ref nFa, ref nFb, ref nFc);

                // With more than two fans, fan 2 is read as well, and its flow is added to fan 1's
                // in the label below.
                if (nQFan>2)
                    m_dataTAC.GetFanInfo(2, ref nFlow2, ref nFa2, ref nFb2, ref nFc2);

                // The flow labels and their setpoint labels are always made visible in both
                // drawings. Which one is actually seen depends only on which canvas is visible.
                labelQS_SP.Visibility = labelQS.Visibility = System.Windows.Visibility.Visible;
                TranslateTransformLabelQS.X = m_bRightLayout ? 0 : ((SynopticPX.ActualWidth - 2 * Canvas.GetLeft(labelQS) - labelQS.ActualWidth) % SynopticPX.ActualWidth);
                TranslateTransformLabelQS_SP.X = m_bRightLayout ? 0 : ((SynopticPX.ActualWidth - 2 * Canvas.GetLeft(labelQS_SP) - labelQS_SP.ActualWidth) % SynopticPX.ActualWidth);
                labelQE_SP.Visibility = labelQE.Visibility = System.Windows.Visibility.Visible;
                TranslateTransformLabelQE.X = m_bRightLayout ?0 : ((SynopticPX.ActualWidth - 2 * Canvas.GetLeft(labelQE) - labelQE.ActualWidth) % SynopticPX.ActualWidth);
                TranslateTransformLabelQE_SP.X = m_bRightLayout ?0 : ((SynopticPX.ActualWidth - 2 * Canvas.GetLeft(labelQE_SP) - labelQE_SP.ActualWidth) % SynopticPX.ActualWidth);
                labelQS_SP_RX.Visibility = labelQS_RX.Visibility = System.Windows.Visibility.Visible;
                TranslateTransformlabelQS_RX.X = m_bRightLayout ? 0 : ((SynopticRX.ActualWidth - 2 * Canvas.GetLeft(labelQS_RX) - labelQS_RX.ActualWidth) % SynopticRX.ActualWidth);
                TranslateTransformlabelQS_SP_RX.X = m_bRightLayout ? 0 : ((SynopticRX.ActualWidth - 2 * Canvas.GetLeft(labelQS_SP_RX) - labelQS_SP_RX.ActualWidth) % SynopticRX.ActualWidth);
                labelQE_SP_RX.Visibility = labelQE_RX.Visibility = System.Windows.Visibility.Visible;
                TranslateTransformlabelQE_RX.X = m_bRightLayout ? 0 : ((SynopticRX.ActualWidth - 2 * Canvas.GetLeft(labelQE_RX) - labelQE_RX.ActualWidth) % SynopticRX.ActualWidth);
                TranslateTransformlabelQE_SP_RX.X = m_bRightLayout ? 0 : ((SynopticRX.ActualWidth - 2 * Canvas.GetLeft(labelQE_SP_RX) - labelQE_SP_RX.ActualWidth) % SynopticRX.ActualWidth);

                // Values
                if (m_dataTAC.GetFlowSetpointUnit(nFan) != "V")
                    labelQS_SP.Content = labelQS_SP_RX.Content = String.Format("{0} {1}", m_dataTAC.GetSetpointFan(nFan),  m_dataTAC.GetFlowSetpointUnit(nFan));
                else    
                    labelQS_SP.Content = labelQS_SP_RX.Content = String.Format("{0:0.0} {1}", m_dataTAC.GetSetpointFan(nFan), m_dataTAC.GetFlowSetpointUnit(nFan));
                // The displayed flow is the sum of the pair, for example 1200 + 1150 gives "2350"
                // followed by the unit read in the condition. With two fans nFlow2 is still 0.
                labelQS.Content = labelQS_RX.Content = String.Format("{0} {1}", nFlow+nFlow2, sUnitFlow);

                // Values
                nFan=3;
                // The second pass reuses the same variables for fan 3, which overwrites fan 1's
                // values.
                m_dataTAC.GetFanInfo(nFan, ref nFlow, ref nFa, ref nFb, ref nFc);

                // With more than two fans, fan 4 replaces fan 2's flow in nFlow2. Otherwise nFlow2
                // is still 0 from its declaration.
                if (nQFan>2)
                    m_dataTAC.GetFanInfo(4, ref nFlow2, ref nFa2, ref nFb2, ref nFc2);

                // A setpoint whose unit is "V" is shown with one decimal, for example 7.46 gives
                // "7.5 V". Any other unit uses default formatting.
                if (m_dataTAC.GetFlowSetpointUnit(nFan) != "V")
                    labelQE_SP.Content = labelQE_SP_RX.Content = String.Format("{0} {1}", m_dataTAC.GetSetpointFan(nFan), m_dataTAC.GetFlowSetpointUnit(nFan));
                else
                    labelQE_SP.Content = labelQE_SP_RX.Content = String.Format("{0:0.0} {1}", m_dataTAC.GetSetpointFan(nFan), m_dataTAC.GetFlowSetpointUnit(nFan));
                // As for the first pair, this label shows the summed flow of fan 3 and, with more
                // than two fans, fan 4.
                labelQE.Content = labelQE_RX.Content = String.Format("{0} {1}", nFlow + nFlow2, sUnitFlow);
                
                /// PX KWin
                KWin.Visibility = labelKWin.Visibility = !m_dataTAC.RX && m_dataTAC.HasKWin() && !bFlat ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformKWin.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(KWin)-KWin.ActualWidth)%SynopticPX.ActualWidth);
                TranslateTransformLabelKWin.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(labelKWin)-labelKWin.ActualWidth)%SynopticPX.ActualWidth);

                // KWin is drawn only on PX. The flat flag picks the _LP image instead of the
                // standard one, so at most one of the two is visible.
                KWin_LP.Visibility = labelKWin_LP.Visibility = !m_dataTAC.RX && m_dataTAC.HasKWin() && bFlat ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformKWin_LP.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(KWin_LP)-KWin_LP.ActualWidth)%SynopticPX.ActualWidth);
                TranslateTransformLabelKWin_LP.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(labelKWin_LP)-labelKWin_LP.ActualWidth)%SynopticPX.ActualWidth);

                // Both KWin labels get the same percentage text. Only the visible one is seen.
                labelKWin.Content = labelKWin_LP.Content = String.Format("{0}%", m_dataTAC.GetOutKWin());

                /// KWout
                KWout.Visibility = labelKWout.Visibility = !m_dataTAC.RX && m_dataTAC.HasKWout() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // KWout has PX and RX twins, both gated by HasKWout() and split by the RX flag.
                TranslateTransformKWout.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(KWout)-KWout.ActualWidth)%SynopticPX.ActualWidth);
                TranslateTransformLabelKWout.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(labelKWout)-labelKWout.ActualWidth)%SynopticPX.ActualWidth);

                KWout_RX.Visibility = labelKWout_RX.Visibility = m_dataTAC.RX && m_dataTAC.HasKWout() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformKWout_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(KWout_RX)-KWout_RX.ActualWidth)%SynopticRX.ActualWidth);
                TranslateTransformlabelKWout_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(labelKWout_RX)-labelKWout_RX.ActualWidth)%SynopticRX.ActualWidth);

                // The output value is shown as a plain percentage, for example 35 gives "35%".
                labelKWout.Content = labelKWout_RX.Content = String.Format("{0}%", m_dataTAC.GetOutKWout());

                /// KWext
                KWext.Visibility = labelKWext.Visibility = !m_dataTAC.RX && (bKWext | bKWext10) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // KWext is shown if either variant flag is set. The | evaluates both flags.
                TranslateTransformKWext.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(KWext)-KWext.ActualWidth)%SynopticPX.ActualWidth);
                TranslateTransformLabelKWext.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(labelKWext)-labelKWext.ActualWidth)%SynopticPX.ActualWidth);

                KWext_RX.Visibility = labelKWext_RX.Visibility = m_dataTAC.RX && (bKWext | bKWext10) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformKWext_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(KWext_RX)-KWext_RX.ActualWidth)%SynopticRX.ActualWidth);
                TranslateTransformlabelKWext_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(labelKWext_RX)-labelKWext_RX.ActualWidth)%SynopticRX.ActualWidth);

                // When the KWext10 flag is set, its output is shown. Otherwise the KWext output is
                // shown, even if only KWext10 made the element visible.
                labelKWext.Content = labelKWext_RX.Content = bKWext10 ? String.Format("{0}%", m_dataTAC.GetOutKWext10()) : String.Format("{0}%", m_dataTAC.GetOutKWext());

                /// IBA
                IBA.Visibility = labelIBA.Visibility = !m_dataTAC.RX && m_dataTAC.HasIBA() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // IBA follows the same PX/RX split, gated by HasIBA().
                TranslateTransformIBA.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(IBA)-IBA.ActualWidth)%SynopticPX.ActualWidth);
                TranslateTransformLabelIBA.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(labelIBA)-labelIBA.ActualWidth)%SynopticPX.ActualWidth);

                IBA_RX.Visibility = labelIBA_RX.Visibility = m_dataTAC.RX && m_dataTAC.HasIBA() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformIBA_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(IBA_RX)-IBA_RX.ActualWidth)%SynopticRX.ActualWidth);
                TranslateTransformlabelIBA_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(labelIBA_RX)-labelIBA_RX.ActualWidth)%SynopticRX.ActualWidth);

                // The IBA labels show the value returned by GetOutNV().
                labelIBA.Content = labelIBA_RX.Content = String.Format("{0}%", m_dataTAC.GetOutNV());

                /// EBA
                EBA.Visibility = labelEBA.Visibility = !m_dataTAC.RX && bEBA ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // EBA is gated by the flag read in the condition rather than by a fresh call.
                TranslateTransformEBA.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(EBA)-EBA.ActualWidth)%SynopticPX.ActualWidth);
                TranslateTransformLabelEBA.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(labelEBA)-labelEBA.ActualWidth)%SynopticPX.ActualWidth);

                EBA_RX.Visibility = labelEBA_RX.Visibility = m_dataTAC.RX && bEBA ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformEBA_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(EBA_RX)-EBA_RX.ActualWidth)%SynopticRX.ActualWidth);
                TranslateTransformlabelEBA_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(labelEBA_RX)-labelEBA_RX.ActualWidth)%SynopticRX.ActualWidth);

                // Both EBA labels share one percentage text.
                labelEBA.Content = labelEBA_RX.Content = String.Format("{0}%", m_dataTAC.GetOutEBA());

                /// EBA_REV
                EBA_REV.Visibility = labelEBA_REV.Visibility = !m_dataTAC.RX && bEBA_REV ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // EBA_REV is gated by its own flag read in the condition.
                TranslateTransformEBA_REV.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(EBA_REV)-EBA_REV.ActualWidth)%SynopticPX.ActualWidth);
                TranslateTransformLabelEBA_REV.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(labelEBA_REV)-labelEBA_REV.ActualWidth)%SynopticPX.ActualWidth);

                EBA_REV_RX.Visibility = labelEBA_REV_RX.Visibility = m_dataTAC.RX && bEBA_REV ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformEBA_REV_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(EBA_REV_RX)-EBA_REV_RX.ActualWidth)%SynopticRX.ActualWidth);
                TranslateTransformlabelEBA_REV_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(labelEBA_REV_RX)-labelEBA_REV_RX.ActualWidth)%SynopticRX.ActualWidth);

                // Both EBA_REV labels share the reversed EBA output as a percentage.
                labelEBA_REV.Content = labelEBA_REV_RX.Content = String.Format("{0}%", m_dataTAC.GetOutEBA_REV());

                /// EBA_M
                EBA_M.Visibility = labelEBA_M.Visibility = !m_dataTAC.RX && bEBA_COOL ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // The EBA_M elements are gated by the EBA_COOL flag.
                TranslateTransformEBA_M.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(EBA_M)-EBA_M.ActualWidth)%SynopticPX.ActualWidth);
                TranslateTransformLabelEBA_M.X = m_bRightLayout?0:((SynopticPX.ActualWidth-2*Canvas.GetLeft(labelEBA_M)-labelEBA_M.ActualWidth)%SynopticPX.ActualWidth);

                EBA_M_RX.Visibility = labelEBA_M_RX.Visibility = m_dataTAC.RX && bEBA_COOL ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                TranslateTransformEBA_M_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(EBA_M_RX)-EBA_M_RX.ActualWidth)%SynopticRX.ActualWidth);
                TranslateTransformlabelEBA_M_RX.X = m_bRightLayout?0:((SynopticRX.ActualWidth-2*Canvas.GetLeft(labelEBA_M_RX)-labelEBA_M_RX.ActualWidth)%SynopticRX.ActualWidth);
                
                // Their labels show the EBA_COOL output.
                labelEBA_M.Content = labelEBA_M_RX.Content = String.Format("{0}%", m_dataTAC.GetOutEBA_COOL());

                // LIST OF ACTIVE ALARMS
                GetActiveAlarmList();
            }

            // This runs whether or not the condition succeeded, so a failed read still lets the
            // next tick retry.
            m_timerShowSynoptic.IsEnabled = true;
        }
    }
}
