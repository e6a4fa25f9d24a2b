/*
 * Describes one settings menu: its name, submenu, description, visibility condition and the
 * parameters it shows. Every setting created through CreateSetting is kept in a static map keyed
 * by type and subtype. Visibility works on two levels: IsSettingVisible evaluates the menu's
 * condition, and GetParameterToShow filters the parameters by their own visibility. MenuInfo
 * derives from this class through the protected constructor and keeps its own registry.
 */
using DataTACLib;
using ModbusLib;
using System.Collections.Generic;

namespace TAC_PC_UI {

    class MenuSettings {
        private ushort m_nRegPassword = 0;
        protected string m_sName = "";
        private string m_sSubMenu = "";
        private string m_sDescription = "";
        protected string m_sCondition = "";
        private List<ShowDataTAC> m_arParToShow = new List<ShowDataTAC>();

        protected MenuSettings() { }

        private MenuSettings(string sType, string sSubType, string sCondition, string sDescription, ushort nRegPassword) {
            m_sName = sType;
            m_sSubMenu = sSubType;
            m_sCondition = sCondition;
            m_sDescription = sDescription;
            m_nRegPassword = nRegPassword;
        }

        public void AddMenu(ShowDataTAC showDataTAC) {
            m_arParToShow.Add(showDataTAC);
        }

        public List<ShowDataTAC> GetParameterToShow() {
            // Works on a copy, so the registered parameters stay intact. The i-- makes the loop
            // check the element that shifted into the removed slot: with A visible and B and C
            // hidden, B is removed at index 1 and C is then checked at index 1.
            List<ShowDataTAC> listParamToShow = new List<ShowDataTAC>(m_arParToShow);
            for (short i = 0; i < listParamToShow.Count; i++) {
                if (!listParamToShow[i].IsParameterVisible())
                    listParamToShow.RemoveAt(i--);
            }
            return listParamToShow;
        }

        private static Dictionary<string, MenuSettings> m_mapSettings = new Dictionary<string, MenuSettings>();

        public static void Clear() {
            m_mapSettings = new Dictionary<string, MenuSettings>();
        }

        static public MenuSettings CreateSetting(string sType, string sSubType, string sCondition, string sDescription, ushort nRegPassword) {
            MenuSettings menuSettings = new MenuSettings(sType, sSubType, sCondition, sDescription, nRegPassword);
            // The key joins type and subtype with a semicolon, e.g. "Fan;Speed"; registering the
            // same pair twice makes Dictionary.Add throw.
            m_mapSettings.Add(string.Format("{0};{1}", sType, sSubType), menuSettings);
            return menuSettings;
        }

        static public MenuSettings GetSetting(string sType, string sSubType) {
            if (!m_mapSettings.ContainsKey(string.Format("{0};{1}", sType, sSubType)))
                return null;
            return m_mapSettings[string.Format("{0};{1}", sType, sSubType)];
        }

        public bool IsSettingVisible() {
            // No condition means visible; otherwise the expression must evaluate to exactly 1.
            if (m_sCondition == "")
                return true;
            return ShowDataTAC.ComputeExpression(m_sCondition, true, DataTAC.VALUE_TYPE.NONE) == 1;
        }

        public string NAME_TEXT {
            get {
                return ShowDataTAC.GetTextTranslated(m_sName); 
            }
            set {
                m_sName = value;
            }
        }

        public string DESCRIPTION_TEXT {
            get {
                return ShowDataTAC.GetTextTranslated(m_sDescription);
            }
            set {
                m_sDescription = value;
            }
        }

        public string SUB_MENU {
            get {
                return ShowDataTAC.GetTextTranslated(m_sSubMenu);
            }
            set {
                m_sSubMenu = value;
            }
        }
    }
}
