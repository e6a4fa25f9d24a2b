/*
 * Keeps a static registry of info menus keyed by type name, filled through CreateInfo, and a
 * separate list of the keys currently visible. UpdateMenuVisible must run before the index-based
 * getters, because GetQInfoVisible, GetInfo and GetInfoTitle read the visible list, not the
 * registry.
 */
using System.Collections.Generic;

namespace TAC_PC_UI {

    class MenuInfo : MenuSettings {

        private static Dictionary<string, MenuInfo> m_mapInfo = new Dictionary<string, MenuInfo>();
        private static List<string> m_listInfoVisible = new List<string>();

        private MenuInfo(string sType, string sCondition) {
            m_sName = sType;
            m_sCondition = sCondition;
        }

        static public MenuInfo CreateInfo(string sType, string sCondition) {
            MenuInfo menuInfo = new MenuInfo(sType, sCondition);
            // The format keeps only sType as the key, so a second info with the same type makes
            // Dictionary.Add throw.
            m_mapInfo.Add(string.Format("{0}", sType, ""), menuInfo);
            return menuInfo;
        }

        public static void Clear() {
            m_mapInfo = new Dictionary<string, MenuInfo>();
        }

        public static void UpdateMenuVisible() {
            m_listInfoVisible.Clear();

            foreach (KeyValuePair<string, MenuInfo> dict in m_mapInfo) {
                if (m_mapInfo[dict.Key].IsSettingVisible()) {
                    List<ShowDataTAC> listParamToShow = m_mapInfo[dict.Key].GetParameterToShow();
                    bool bParamVis = false;
                    // The empty loop stops at the first parameter that reports visible, so an
                    // entry is listed only when at least one of its shown parameters is visible.
                    for (short n = 0; n < listParamToShow.Count && !bParamVis; bParamVis = listParamToShow[n].IsParameterVisible(), n++)
                        ;
                    
                    if (bParamVis)
                        m_listInfoVisible.Add(dict.Key);
                }
            }
        }

        public static short GetQInfoVisible() {
            return (short)m_listInfoVisible.Count;
        }

        static public MenuInfo GetInfo(short nIndexMenu) {
            // The key check returns null when Clear has emptied the registry but the visible list
            // has not been rebuilt yet.
            if (nIndexMenu >= m_listInfoVisible.Count || !m_mapInfo.ContainsKey(m_listInfoVisible[nIndexMenu]))
                return null;
            return m_mapInfo[m_listInfoVisible[nIndexMenu]];
        }

        static public string GetInfoTitle(short nIndexMenu) {
            if (nIndexMenu >= m_listInfoVisible.Count)
                return "";
            return ShowDataTAC.GetTextTranslated(m_listInfoVisible[nIndexMenu]);            
        }
    }
}
