/*
 * Holds the entries of one rotary menu as three parallel lists: an image, a title key and an info
 * key for each entry, so index i names the same entry in all three. AddMenu and ResetMenu change
 * the three lists together. The getters look entries up by index and pass the stored keys through
 * ShowDataTAC.GetTextTranslated.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace TAC_PC_UI {
    class RotaryMenuInfo {
        public enum MENU_ROT_TYPE { MAIN = 0, SETUP = 1, ROOT = MAIN }; // the root menu is the main one

        private RotaryMenuInfo.MENU_ROT_TYPE m_menuRotType;
        /// <summary>
        /// Navigation position kept for callers; nothing in this class reads it or checks its
        /// range.
        /// </summary>
        private short m_nMenuNav = 0;
        private List<BitmapImage> m_listImageMenuRot = new List<BitmapImage>();
        private List<string> m_listMenu = new List<string>();
        private List<string> m_listMenuInfo = new List<string>();

        public RotaryMenuInfo(MENU_ROT_TYPE menuRotType) {
            m_menuRotType = menuRotType;
        }

        /// <summary>
        /// Title and info are trimmed before storage, so " Setup " is stored and later looked up as
        /// "Setup".
        /// </summary>
        public void AddMenu(BitmapImage imageMenuRot, string sTitle, string sInfoMessage) {
            m_listImageMenuRot.Add(imageMenuRot);
            m_listMenu.Add(sTitle.Trim());
            m_listMenuInfo.Add(sInfoMessage.Trim());
        }

        public void ResetMenu() {
            m_listImageMenuRot.Clear();
            m_listMenu.Clear();
            m_listMenuInfo.Clear();
        }

        public string GetMenuTitle(short nIndex) {
            if (nIndex < m_listMenu.Count)
                return ShowDataTAC.GetTextTranslated(m_listMenu[nIndex]);
            return "";
        }

        /// <summary>
        /// Returns the stored, trimmed key without translation, unlike GetMenuTitle.
        /// </summary>
        public string GetMenuTitleID(short nIndex) {
            if (nIndex < m_listMenu.Count)
                return m_listMenu[nIndex];
            return "";
        }

        public string GetMenuInfo(short nIndex) {
            if (nIndex < m_listMenuInfo.Count)
                return ShowDataTAC.GetTextTranslated(m_listMenuInfo[nIndex]);
            return "";
        }

        public MENU_ROT_TYPE MENU_ROT {
            get {
                return m_menuRotType;
            }
            set {
                m_menuRotType = value;
            }
        }

        /// <summary>
        /// Replacing a list through this setter or through ListMenu leaves the other lists
        /// untouched, so the caller must keep their lengths matched.
        /// </summary>
        public List<BitmapImage> ListImageMenuRot {
            get {
                return m_listImageMenuRot;
            }
            set {
                m_listImageMenuRot = value;
            }
        }

        public List<string> ListMenu {
            get {
                return m_listMenu;
            }
            set {
                m_listMenu = value;
            }
        }
        
        public short MenuNav { 
            get {
                return m_nMenuNav;
            }
            set {
                m_nMenuNav = value;
            }
        }
    }
}
