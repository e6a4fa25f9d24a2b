/*
 * Models one setup parameter of the PC interface. Its value comes either from a device register,
 * read and written through a shared DataTAC object, or, when its register number is 0, from a
 * static name-to-string table of internal parameters shared by every instance. Display goes
 * through GetValue and GetPrintedValue, which format by value type, unit and discrete labels.
 * Editing goes through CorrectEditingValue while typing, then UpdateEditedValue to parse and
 * clamp, then UpdateValueFromEditing to write to the register or the table. Visibility conditions
 * and limits are strings evaluated by ComputeExpression and ComputeOperand, which call each other
 * recursively; SetDataTAC must run before any call that reaches the device object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.IO.Ports;
using System.Text.RegularExpressions;
using DataTACLib;

namespace TAC_PC_UI
{
    /// <summary>
    /// Instances are configured through their properties. The NAME_TEXT and REGISTER setters also
    /// add or remove the instance's entry in the shared internal-parameter table, so a parameter
    /// left at register 0 with a name gets an entry holding "0".
    /// </summary>
    class ShowDataTAC
    {
        /// <summary>
        /// Shared by all instances and keyed by the untranslated name ID. Values are strings:
        /// numbers parsed with Convert.ToInt32, free text for TEXT parameters, or the marker
        /// COMPUTE, which GetValue(ref) resolves through DataTAC. Entries are created only by the
        /// NAME_TEXT setter; UpdateInternalValues and SetInternalValue change existing keys but
        /// never add any.
        /// </summary>
        static Dictionary<string, string> m_mapInternalParameters = new Dictionary<string, string>();
        /// <summary>
        /// Sentinel for a failed evaluation in ComputeExpression and ComputeOperand. An
        /// intermediate value equal to it stops the evaluation loop, and the public result is this
        /// value cast to int; ComputeOperand compares recursive results against that same cast.
        /// </summary>
        static double EXP_ERROR_CODE = 4294967295;
        /// <summary>
        /// Single device object used by every instance and by the static evaluator; it stays null
        /// until SetDataTAC is called.
        /// </summary>
        static DataTAC m_dataTAC = null;

        public static void SetDataTAC(DataTAC dataTAC)
        {
            // Replaces the device object for all instances at once, since the field is static.
            m_dataTAC = dataTAC;
        }

        public bool IsParameterVisible()
        {
            if( this.m_sConditionToShow == "#40550=1 + #40550=3 + #40550=8 + ((#40550=4 + #40550=9)*#40003!=26006)" )
                this.m_sConditionToShow =  "#40550=1 + #40550=3 + #40550=8 + ((#40550=4 + #40550=9)*#40003!=26006)" ;
            // An empty condition means always shown. Otherwise the condition is evaluated in
            // boolean mode, where '+' is OR and '*' is AND, and only a result of exactly 1 shows
            // the parameter, so an evaluation error hides it. Example: with register 40550 holding
            // 3, "#40550=1 + #40550=3" evaluates its two sides to 0 and 1, and the OR gives 1.
            return this.m_sConditionToShow == "" || ComputeExpression(this.m_sConditionToShow, true, this.ValueType) == 1 ;
        }

        public List<KeyValuePair<string, ushort>> GetDiscreteValues()
        {
            List<KeyValuePair<string, ushort>> lstDiscreteValues = new List<KeyValuePair<string, ushort>>();
            // For the COM port parameter the choices come from the serial ports present now, not
            // from DISCRETE_VALUES. Each value is the number after the first three characters of
            // the port name, so "COM7" gives 7; a tail that is not a number makes Convert.ToUInt16
            // throw.
            if (m_sNameTextID == "APP_S_COM_PORT")
            {   // Mettre dynamiquement les valeurs de port COM disponibles !
                foreach (string sCOM in SerialPort.GetPortNames())
                    lstDiscreteValues.Add(new KeyValuePair<string, ushort>(sCOM, Convert.ToUInt16(sCOM.Substring(3))));
            }
            else
            {
                // DISCRETE_VALUES has the form "TEXT_ID=number;TEXT_ID=number". Each label is
                // translated and each number must fit a ushort. Pieces that do not split into
                // exactly two parts at '=', such as the empty piece after a trailing ';', are
                // skipped.
                string[] arrDiscreteValues = m_sDiscreteValues.Split(';');
                foreach (string sDiscreteValue in arrDiscreteValues)
                {
                    string[] arrDiscreteValueTemp = sDiscreteValue.Split('=');
                    if (arrDiscreteValueTemp.Length == 2)
                        lstDiscreteValues.Add(new KeyValuePair<string, ushort>(GetTextTranslated(arrDiscreteValueTemp[0]), Convert.ToUInt16(arrDiscreteValueTemp[1])));
                }
            }
            return lstDiscreteValues;
        }

        /// <summary>
        /// TEXT parameters return their table entry directly, and the dictionary indexer throws if
        /// the name was never registered. IP parameters read four consecutive registers. Every
        /// other type goes through GetValue(ref), whose success flag is ignored here.
        /// </summary>
        public string GetValue()
        {
            int nTotalValue = 0 ;
            if (this.m_type == PARAMETER_TYPE.TEXT)
                return m_mapInternalParameters[this.m_sNameTextID];
            else if (this.m_type == PARAMETER_TYPE.IP) {
                int[] arrIPInteger = new int[4];
                // Register n holds the first octet and n+3 the last, so REGISTER 40100 reads 40100
                // to 40103; the boolean results of these reads are not checked.
                for( short i = 0; i < arrIPInteger.Length; i++)
                    m_dataTAC.GetRegisterValue(ref arrIPInteger[i], (ushort)(this.m_nRegister + i), this.m_b32 );
                return string.Format("{0}.{1}.{2}.{3}", arrIPInteger[0], arrIPInteger[1], arrIPInteger[2], arrIPInteger[3]);
            }
            else
            {
                GetValue(ref nTotalValue);
                return string.Format("{0}", nTotalValue);
            }
        }

        /// <summary>
        /// Fills nValue and returns false only when a register read fails. Internal parameters
        /// (register 0 with a known name) come from the table, and COMPUTE entries are derived
        /// through DataTAC for the three names tested below. For a TEXT entry the stored text goes
        /// to Convert.ToInt32, which throws unless it is numeric; GetPrintedValue avoids this call
        /// for TEXT.
        /// </summary>
        public bool GetValue(ref int nValue)
        {
            // Reset first, so that a COMPUTE name not matched below, or a TEXT parameter without a
            // table entry, reports 0 with a true result.
            nValue = 0;

            //Gestion des paramètres internes
            if ( this.m_nRegister == 0 && this.m_sNameTextID != "" && m_mapInternalParameters.ContainsKey(this.m_sNameTextID) )
            {   // Si il y a un ID pour le paramètre et qu'il est dans la hash table des paramètres internes on récupère sa valeur.
                if (m_mapInternalParameters[this.m_sNameTextID] == "COMPUTE")
                {   // La valeur doit être calculée à partir des registres correspondant
                    if (this.m_sNameTextID == "ID_COMFORT_T_MODE")
                        nValue = (int)m_dataTAC.GetComfortMode();
                    else if (this.m_sNameTextID == "ID_MAINTENANCE_3")
                        nValue = m_dataTAC.GetMaintenancePeriodRest(false);
                    else if (this.m_sNameTextID == "ID_MAINTENANCE_12")
                        nValue = m_dataTAC.GetMaintenancePeriodRest(true);
                }
                else
                    nValue = System.Convert.ToInt32(m_mapInternalParameters[this.m_sNameTextID]);
            }
            else if (this.TYPE != PARAMETER_TYPE.TEXT && !m_dataTAC.GetRegisterValue(ref nValue, this.m_nRegister, this.m_b32))
                return false;

            //On effectue un masquage pour n'avoir que la valeur du bit nécessaire
            if (this.m_nBit >= 0)
                nValue = (nValue >> this.m_nBit) & 1;

            // nValue has already been reduced to a single bit when BIT is 0 or more, for internal
            // and register values alike. Example: BIT 2 and a raw value of 6 (binary 110) give 1.
            // BIT stays -1 when the whole value is wanted.
            return true;
        }

        public static void ClearInternalValues()
        {
            // Empties the whole table, including the entries added by NAME_TEXT. GetValue on a
            // TEXT parameter then throws until names are assigned again, and UpdateInternalValues
            // cannot restore values, because it only updates keys that already exist.
            m_mapInternalParameters.Clear();
        }

        public static void UpdateInternalValues(Dictionary<string, string> mapInternalValues)
        {
            // Merges saved values: keys already present take the new string, and keys not present
            // are ignored, so a saved set never adds a parameter that no instance registered.
            foreach (KeyValuePair<string, string> pair in mapInternalValues)
            {
                if (m_mapInternalParameters.ContainsKey(pair.Key))
                    m_mapInternalParameters[pair.Key] = pair.Value;
            }
        }

        public static Dictionary<string, string> GetInternalValues()
        {
            // Returns a copy, so callers can edit or store it without changing the live table; it
            // pairs with UpdateInternalValues for saving and restoring.
            return new Dictionary<string,string>(m_mapInternalParameters);
        }

        public static string GetInternalValue(string sParID)
        {
            // Returns "" for an unknown ID instead of throwing, unlike GetValue on a TEXT
            // parameter.
            if (m_mapInternalParameters.ContainsKey(sParID))
                return m_mapInternalParameters[sParID];
            return "";
        }

        public static void SetInternalValue(string sParID, string sValue)
        {
            // IDs not already in the table are ignored.
            if (m_mapInternalParameters.ContainsKey(sParID))
                m_mapInternalParameters[sParID] = sValue;
        }

        /// <summary>
        /// Reads the maximum when bMinOrMax is true and the minimum otherwise. A limit starting
        /// with '#' names an internal parameter or a register, so "#40100" reads register 40100
        /// with this parameter's width flag. Any other non-empty text is converted with this
        /// parameter's value type. An empty limit returns false and leaves nLimitValue at
        /// int.MaxValue or int.MinValue.
        /// </summary>
        public bool GetLimitValue(ref int nLimitValue, bool bMinOrMax)
        {
            nLimitValue = bMinOrMax ? int.MaxValue : int.MinValue;
            string sLimitValue = bMinOrMax ? m_sMaxValue : m_sMinValue;
            if (sLimitValue.Trim().IndexOf("#") == 0)
			{
				// The text after '#' is tried first as an internal-parameter key. Only when it is
				// absent is it parsed as a register number, so an unknown non-numeric name makes
				// Convert.ToUInt16 throw.
				if (m_mapInternalParameters.ContainsKey(sLimitValue.Substring(1)))
					nLimitValue = Convert.ToInt32(m_mapInternalParameters[sLimitValue.Substring(1)]);
				else
					return m_dataTAC.GetRegisterValue(ref nLimitValue, Convert.ToUInt16(sLimitValue.Substring(1)), m_b32);
			}
            else if (sLimitValue != "")
                nLimitValue = m_dataTAC.ConvertExpressionToDataValue(sLimitValue, this.ValueType);
            else
                return false;
            return true;
        }

        /// <summary>
        /// Commits the edited value. Numeric types go to the internal table when their name is
        /// registered there, and to the device register otherwise. IP text is written as four
        /// registers, and TEXT goes only to the table. DISCRETE and AUTORESET use EDITING_VALUE
        /// like VALUE, so their chosen value must already be stored there; other types are ignored.
        /// </summary>
        public void UpdateValueFromEditing()
        {
            if ( TYPE == PARAMETER_TYPE.VALUE || TYPE == PARAMETER_TYPE.DISCRETE || TYPE == PARAMETER_TYPE.AUTORESET )
            {   // Vérification pour ne pas envoyer une valeur par défaut (0) pour un paramètre interne et ne pas l'enregistrer dans DataTAC !
                if( m_mapInternalParameters.ContainsKey(m_sNameTextID) )
                   m_mapInternalParameters[m_sNameTextID] = string.Format("{0}", this.EDITING_VALUE);
                else
                    m_dataTAC.WriteValueToCB(EDITING_VALUE, this.REGISTER, this.m_b32);
            }
            else if (TYPE == PARAMETER_TYPE.IP)
            {   // Découpage de l'adresse IP en 4 nombres (Attention gérer une série de points)
                // Two adjacent dots produce an empty part, which Convert.ToUInt16 rejects with
                // FormatException. So "1..2.3" is not written even though it splits into four
                // parts.
                string[] arrIPString = this.m_sValueText.Split('.');
                ushort[] arrIPInteger = new ushort[4];
                // The address is written only when it has exactly four parts and each one parses
                // as a ushort. Values above 255 are not rejected here.
                bool bInsert = (arrIPString.Length == 4);
                // bInsert is part of the loop condition, so parsing stops at the first bad part.
                for (short i = 0; bInsert && i < arrIPString.Length; i++)
                {
                    try
                    {
                        arrIPInteger[i] = Convert.ToUInt16(arrIPString[i]);
                    }
                    catch (FormatException)
                    {
                        bInsert = false;
                    }
                    catch (OverflowException)
                    {
                        bInsert = false;
                    }
                }
                // Envoi des valeurs de l'adresse IP à ModBus
                for (short i = 0; bInsert && i < arrIPInteger.Length; i++ )
                    m_dataTAC.WriteValueToCB((int)arrIPInteger[i], (ushort)(this.REGISTER + i), false);
            }
            else if (TYPE == PARAMETER_TYPE.TEXT)
            {
                // TEXT values never reach the device; a TEXT parameter without a table entry keeps
                // its edited text only in VALUE_TEXT.
                if( m_mapInternalParameters.ContainsKey(m_sNameTextID) )
                    m_mapInternalParameters[m_sNameTextID] = string.Format("{0}", this.m_sValueText);
            }
        }

        /// <summary>
        /// Filters input as the user types. Characters that are not allowed are removed, and the
        /// text is cut to a maximum length: 4 for temperature, voltage and RPM step; 3 for constant
        /// pressure, pressure and percentage; 15 for IP; 6 otherwise. Truncation happens before filtering, so
        /// removed characters still count toward the length.
        /// </summary>
        public string CorrectEditingValue(string sEditingValue)
        {
            // Ne traiter que les éléments type Value ou IP
            if (m_type != PARAMETER_TYPE.VALUE && m_type != PARAMETER_TYPE.IP) return sEditingValue;
            // On calcule en fonction du type de la valeur ce qu'il est possible d'entrer
            string sRestrictionRegex = "[^0-9]";
            // VALUE parameters use the current thread culture's decimal separator, while IP always
            // uses '.'. On a comma culture a temperature accepts "21,5" but "21.5" loses its dot
            // and becomes "215". Convert.ToChar throws unless the separator string is exactly one
            // character.
            char cValueSeparator = (m_type == PARAMETER_TYPE.VALUE) ? Convert.ToChar(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator) : '.';
            // Default cap for VALUE types not listed below. These types also allow digits only, so
            // they cannot carry a sign or decimals.
            short nLength = 6;
            if ( m_type == PARAMETER_TYPE.VALUE)
            {
                if (ValueType == DataTAC.VALUE_TYPE.TEMPERATURE || ValueType == DataTAC.VALUE_TYPE.VOLT || ValueType == DataTAC.VALUE_TYPE.TENTH_RPM )
                {
                    nLength = 4;
                    // The separator is placed inside a character class. The temperature variant
                    // also keeps '-', which is literal because it comes last in the class.
                    sRestrictionRegex = string.Format("[^0-9{0}]",cValueSeparator);
                    if (ValueType == DataTAC.VALUE_TYPE.TEMPERATURE) // Pour les températures négatives.
                        sRestrictionRegex = string.Format("[^0-9{0}-]", cValueSeparator);
                    // Vérifier qu'il n'y a pas deux séparateurs
                    string[] arrSeparator = sEditingValue.Split(cValueSeparator);
                    // Only the first two pieces survive, so "1.2.3" becomes "1.2"; this happens
                    // before truncation and filtering.
                    if (arrSeparator.Length > 2)
                        sEditingValue = string.Format("{0}{1}{2}",arrSeparator[0], cValueSeparator, arrSeparator[1]);
                }
                else if (ValueType == DataTAC.VALUE_TYPE.PRESSURE_CP || ValueType == DataTAC.VALUE_TYPE.PRESSURE || ValueType == DataTAC.VALUE_TYPE.PERCENT )
                {
                    // Digits only, three at most, so "1250" becomes "125".
                    nLength = 3;
                }
            }
            else if ( m_type == PARAMETER_TYPE.IP )
            {
                nLength = 15;
                sRestrictionRegex = string.Format("[^0-9{0}]", cValueSeparator);
            }
            // On tronque la valeur à nLength caractères max
            if (sEditingValue.Length > nLength)
                sEditingValue = sEditingValue.Substring(0, nLength);
            // On ne garde que les caractères autorisés
            sEditingValue = Regex.Replace(sEditingValue, sRestrictionRegex, "");
            // Example for a temperature on a '.' culture: "-12.75" is cut to "-12." and keeps all
            // four characters; UpdateEditedValue later drops the trailing separator.
            return sEditingValue;
        }

        public string NAME_TEXT
        {
            // Translated on every read through GetTextTranslated; GetNameTextID gives the raw key.
            get { return GetTextTranslated(this.m_sNameTextID); }
            set { 
                // The REGISTER setter removes this entry again once a non-zero register is set. So
                // either order of assignment ends with table entries only for parameters whose
                // register stays 0.
                this.m_sNameTextID = value;
                    // si ce paramètre n'est pas un registre et qu'il est inconnu on l'ajoute dans la hash table des paramètres pour le manipuler
                if (this.m_nRegister == 0 && !m_mapInternalParameters.ContainsKey(m_sNameTextID))
                    m_mapInternalParameters.Add(m_sNameTextID, "0");
            }
        }

        public string DESCRIPTION_TEXT
        {
            // Translated on every read, like NAME_TEXT.
            get { return GetTextTranslated(this.m_sDescriptionTextID); }
            set { this.m_sDescriptionTextID = value; }
        }

        public string SETUP_TYPE
        {
            get { return this.m_sSetupType; }
            set { this.m_sSetupType = value; }
        }

        public string CONDITION_TO_SHOW
        {
            // Read by IsParameterVisible; an empty string means always shown.
            get { return this.m_sConditionToShow; }
            set { this.m_sConditionToShow = value; }
        }

        /// <summary>
        /// Drives DataTAC conversions between raw and displayed values, the unit from
        /// GetPrintedUnit, and the typing rules in CorrectEditingValue.
        /// </summary>
        public DataTAC.VALUE_TYPE ValueType
        {
            get { return this.m_valueType; }
            set { this.m_valueType = value; }
        }

        public string SUB_MENU
        {
            get { return this.m_sSubMenu; }
            set { this.m_sSubMenu = value; }
        }

        internal PARAMETER_TYPE TYPE
        {
            get { return this.m_type; }
            set { this.m_type = value; }
        }

        public string SUB_MENU_CHILD
        {
            // Translated on read like NAME_TEXT; the stored value is the raw ID.
            get { return GetTextTranslated(this.m_sSubMenuChild); }
            set { this.m_sSubMenuChild = value; }
        }

        public string DISCRETE_VALUES
        {
            get { return this.m_sDiscreteValues; }
            set { this.m_sDiscreteValues = value; }
        }

        public ushort REGISTER
        {
            get { return m_nRegister; }
            // A non-zero register turns an internal parameter back into a register parameter by
            // dropping its table entry. Setting 0 never re-adds an entry; only NAME_TEXT does
            // that.
            set { m_nRegister = value; if( m_nRegister != 0 && m_mapInternalParameters.ContainsKey(m_sNameTextID) ) m_mapInternalParameters.Remove(m_sNameTextID) ; }
        }

        /// <summary>
        /// Raw value being edited. UpdateEditedValue sets it after clamping, UpdateValueFromEditing
        /// writes it, and GetPrintedValue falls back to it when a register read fails.
        /// </summary>
        public int EDITING_VALUE
        {
            get { return m_nEditingValue; }
            set { m_nEditingValue = value; }
        }

        public string MIN_VALUE
        {
            // Either a '#' reference or an expression in display units, read by GetLimitValue;
            // empty means no minimum.
            get { return this.m_sMinValue; }
            set { this.m_sMinValue = value; }
        }

        public string MAX_VALUE
        {
            // Same format as MIN_VALUE; empty means no maximum.
            get { return this.m_sMaxValue; }
            set { this.m_sMaxValue = value; }
        }

        public bool bits32
        {
            // Width flag passed to this parameter's DataTAC register reads and writes. IP writes
            // and register reads inside ComputeExpression pass false instead.
            get { return m_b32; }
            set { m_b32 = value; }
        }

        public short BIT 
        {
            // -1 selects the whole value; 0 or more makes GetValue(ref) return only that bit.
            get { return m_nBit; }
            set { m_nBit = value; }
        }

        public string VALUE_TEXT
        {
            // Edited text for non-VALUE types; it is set by UpdateEditedValue and parsed by
            // UpdateValueFromEditing for IP and TEXT.
            get { return this.m_sValueText; }
            set { this.m_sValueText = value; }
        }

        /// <summary>
        /// GetPrintedValue has a branch only for VALUE, DISCRETE, IP and TEXT. For UNDEFINED,
        /// AUTORESET and SUB_MENU it returns "" unless the edited-text fallback applies.
        /// </summary>
        public enum PARAMETER_TYPE
        {
            UNDEFINED = 0, VALUE, DISCRETE, AUTORESET, IP, TEXT, SUB_MENU
        }
        string m_sConditionToShow = "";
        string m_sNameTextID = "";
        string m_sDescriptionTextID = "";
        string m_sSetupType = "";
        string m_sSubMenu = "";
        string m_sSubMenuChild = "";
        string m_sDiscreteValues = "";
        string m_sMinValue = "";
        string m_sMaxValue = "";
        /// <summary>
        /// -1 by default, meaning no bit extraction.
        /// </summary>
        short m_nBit = -1;
        string m_sValueText = "";
        /// <summary>
        /// 0 marks an internal parameter whenever its name is in the table.
        /// </summary>
        ushort m_nRegister;
        int m_nEditingValue;
        bool m_b32;
        DataTAC.VALUE_TYPE m_valueType;
        PARAMETER_TYPE m_type;

        /// <summary>
        /// Evaluates a condition or arithmetic string by repeated rewriting. Each pass finds one
        /// operator, evaluates the text on each side through ComputeOperand, which recurses back
        /// here, and splices the number in place of the consumed text. '+' is searched first, then
        /// '*', then '/' in arithmetic mode or the comparisons in boolean mode, so '+' binds
        /// loosest. Comparisons are never evaluated in arithmetic mode.
        /// </summary>
        public static int ComputeExpression(string sExpression, bool bBoolean = false, DataTAC.VALUE_TYPE valueType = DataTAC.VALUE_TYPE.NONE )
        {
            if (sExpression == "#40023>0 + (#40550>0*#40550!=7) +  #40025=1 + #40027=1")
                sExpression = "#40023>0 + (#40550>0*#40550!=7) +  #40025=1 + #40027=1";

            sExpression = sExpression.Trim();
            // Blank input gives 0 before DataTAC is touched.
            if (sExpression.Length == 0)
                return 0;
            sExpression = sExpression.Replace(" ", ""); // Suppression des espaces
            // Two-character comparisons become single letters so that every operator occupies one
            // index: ">=" becomes 's', "<=" becomes 'l', and "!=" becomes 'd'.
            sExpression = sExpression.Replace(">=", "s");
            sExpression = sExpression.Replace("<=", "l");
            sExpression = sExpression.Replace("!=", "d");

            bool bIsUnitImperial = false;
            // A factor other than 1.0 means the displayed unit differs from the device unit. Only
            // then are literal numbers rewritten as device values, so they compare against raw
            // register values; digits after '#' belong to a register number and are skipped.
            double nMeasuredUnitFactorConversion = m_dataTAC.GetMeasuredUnitFactorConversion(valueType, ref bIsUnitImperial);
            bool bIsRegister = false;
            string sNumber = "";
            //On fait d'abord traiter les paramètres dans l'expression si l'unité n'est pas le métrique
            for (short i = 0; nMeasuredUnitFactorConversion != 1.0 && i < sExpression.Length; i++)
            {
                char c = sExpression[i];
                if (c == '#')
                {
                    // Le paramètre suivant vient d'un registre, ce n'est pas une valeur physique que l'on manipule
                    bIsRegister = true;
                }
                else if (c == '0' || c == '1' || c == '2' || c == '3' || c == '4' || c == '5' || c == '6' || c == '7' || c == '8' || c == '9')
                {
                    if (!bIsRegister)
                        sNumber += c;
                }
                else
                {
                    bIsRegister = false;
                    if (sNumber != "")
                    {   // On se retrouve sur une fin d'entier
                        string sLeftSideExpression = sExpression.Substring(0, i - sNumber.Length);
                        string sRightSideExpression = sExpression.Substring(i);
                        // In boolean mode the number is only normalised through Convert.ToInt32,
                        // so "007" becomes "7"; otherwise it is converted for valueType. The index
                        // moves to the character that ended the number, because the replacement
                        // may differ in length from the original digits.
                        sNumber = string.Format("{0}", bBoolean ? Convert.ToInt32(sNumber) : m_dataTAC.ConvertExpressionToDataValue(sNumber, valueType));
                        sExpression = string.Format("{0}{1}{2}", sLeftSideExpression, sNumber, sRightSideExpression);
                        i = (short)(sLeftSideExpression.Length + sNumber.Length);
                        sNumber = "";
                    }
                }
            }

            //On met le moins avec le signe + pour rester cohérent                                    
             sExpression = sExpression.Replace ("-", "+-");
             // Subtraction becomes addition of a negative, so "5-3" becomes "5+-3" and '+' is the
             // only additive operator. These replacements remove the extra '+' where the minus
             // follows another operator, so "2*-3" stays "2*-3" and ">=-1", stored as "s-1", stays
             // "s-1".
             sExpression = sExpression.Replace ("++-", "+-");
             sExpression = sExpression.Replace ("*+-", "*-");
             sExpression = sExpression.Replace ("/+-", "/-");
             sExpression = sExpression.Replace ("=+-", "=-");
             sExpression = sExpression.Replace (">+-", ">-");
             sExpression = sExpression.Replace ("<+-", "<-");
             sExpression = sExpression.Replace ("s+-", "s-");
             sExpression = sExpression.Replace ("l+-", "l-");
             sExpression = sExpression.Replace ("d+-", "d-");
             // A leading minus would otherwise leave a '+' at index 0, which the '+' search
             // ignores; removing it leaves "-7" as "-7".
             if (sExpression.IndexOf("+-") == 0)
                 sExpression = sExpression.Substring(1);

            double dbExpressionValue = 0.0;
            // dbExpressionValue also serves as the loop's error flag. nOperatorIndex starts at 0
            // only so that the first pass runs.
            int nOperatorIndex = 0;

            while (nOperatorIndex >= 0 && dbExpressionValue != EXP_ERROR_CODE )
            {
                int nStartingLeftPosition = 0;
                int nStartingRightPosition = 0;
                double dbLeftNumber = 0 ;
                double dbRightNumber = 0 ;
                nOperatorIndex = sExpression.IndexOf('+', 0);
                // Only a '+' after index 0 counts, and each operand is all text up to the string
                // edge or the enclosing parenthesis. Example: "(1+2)*3" gives operands 1 and 2
                // with the parentheses consumed, so the text becomes "3*3" and the next pass gives
                // 9.
                if ( nOperatorIndex > 0)
                {   // Si on trouve '+' dans l'expression on fait un traitement particulier pour les parenthèses
                    // Set to the error value before the operands are computed, so a bad operand
                    // ends the loop and the final result is the error code.
                    dbExpressionValue = EXP_ERROR_CODE;
                    dbLeftNumber = ComputeOperand(sExpression, nOperatorIndex, ref nStartingLeftPosition, true, bBoolean);
                    dbRightNumber = ComputeOperand(sExpression, nOperatorIndex, ref nStartingRightPosition, false, bBoolean);
                    if (dbLeftNumber != EXP_ERROR_CODE && dbRightNumber != EXP_ERROR_CODE)
                    {   // Vérification qu'on a des opérandes correctes sinon on ne calcule rien
                        // In boolean mode this is OR: any non-zero sum becomes 1.
                        if (!bBoolean)
                            dbExpressionValue = dbLeftNumber + dbRightNumber;
                        else
                            dbExpressionValue = ((dbLeftNumber + dbRightNumber) == 0) ? 0 : 1;
                    }
                }
                else
                {
                    nOperatorIndex = sExpression.IndexOf('*', 0);
                    // Reached only when no '+' remains after index 0, so the operands of '*'
                    // contain no '+'.
                    if (nOperatorIndex > 0)
                    {   // Une fois les parenthèses traitées on cherche un '*'
                        dbExpressionValue = EXP_ERROR_CODE;
                        dbLeftNumber = ComputeOperand(sExpression, nOperatorIndex, ref nStartingLeftPosition, true, bBoolean);
                        dbRightNumber = ComputeOperand(sExpression, nOperatorIndex, ref nStartingRightPosition, false, bBoolean);
                        if (dbLeftNumber != EXP_ERROR_CODE && dbRightNumber != EXP_ERROR_CODE)
                        {   // Vérification qu'on a des opérandes correctes sinon on ne calcule rien
                            // In boolean mode this is AND: a zero on either side gives 0, and
                            // anything else gives 1.
                            if (!bBoolean)
                                dbExpressionValue = dbLeftNumber * dbRightNumber;
                            else
                                dbExpressionValue = ((dbLeftNumber * dbRightNumber) == 0) ? 0 : 1;
                        }
                    }
                    else if (!bBoolean)
                    {
                        // Division is considered only in arithmetic mode, after '+' and '*' are
                        // gone. A zero divisor leaves the error value in place, so the whole
                        // expression fails.
                        nOperatorIndex = sExpression.IndexOf('/', 0);
                        if (nOperatorIndex > 0)
                        {   // Une fois les parenthèses et les '*' traitées on cherche un '/'
                            dbExpressionValue = EXP_ERROR_CODE;
                            dbLeftNumber = ComputeOperand(sExpression, nOperatorIndex, ref nStartingLeftPosition, true, bBoolean);
                            dbRightNumber = ComputeOperand(sExpression, nOperatorIndex, ref nStartingRightPosition, false, bBoolean);
                            if (dbLeftNumber != EXP_ERROR_CODE && dbRightNumber != EXP_ERROR_CODE && dbRightNumber != 0 )
                            {   // Vérification qu'on a des opérandes correctes sinon on ne calcule rien
                                dbExpressionValue = dbLeftNumber / dbRightNumber;
                            }
                        }
                    }
                    else
                    {   // S'il n'y a rien d'autre on regarde si on a des opérateurs logiques 
                        int nOpeConditionIndex = 0;

                        // The leftmost of the six comparison operators is evaluated, and each
                        // index is kept so the match below can tell which one it was. Example:
                        // "#40550=4" compares the register value with 4 and gives 1 or 0.
                        nOperatorIndex = sExpression.IndexOf('=', 0);
                        int nMinOpeConditionIndex = nOperatorIndex;
                        int nGreaterIndex = sExpression.IndexOf('>', 0);
                        nMinOpeConditionIndex = nGreaterIndex >= 0 && (nGreaterIndex < nMinOpeConditionIndex || nMinOpeConditionIndex < 0) ? nGreaterIndex : nMinOpeConditionIndex;
                        int nLowerIndex = sExpression.IndexOf('<', 0);
                        nMinOpeConditionIndex = nLowerIndex >= 0 && (nLowerIndex < nMinOpeConditionIndex || nMinOpeConditionIndex < 0) ? nLowerIndex : nMinOpeConditionIndex;
                        int nGreaterEqualIndex = sExpression.IndexOf('s', 0);
                        nMinOpeConditionIndex = nGreaterEqualIndex >= 0 && (nGreaterEqualIndex < nMinOpeConditionIndex || nMinOpeConditionIndex < 0) ? nGreaterEqualIndex : nMinOpeConditionIndex;
                        int nLowerEqualIndex = sExpression.IndexOf('l', 0);
                        nMinOpeConditionIndex = nLowerEqualIndex >= 0 && (nLowerEqualIndex < nMinOpeConditionIndex || nMinOpeConditionIndex < 0) ? nLowerEqualIndex : nMinOpeConditionIndex;
                        int nDifferentIndex = sExpression.IndexOf('d', 0);
                        nMinOpeConditionIndex = nDifferentIndex >= 0 && (nDifferentIndex < nMinOpeConditionIndex || nMinOpeConditionIndex < 0) ? nDifferentIndex : nMinOpeConditionIndex;
                        // On recale nOpeConditionIndex pour ne pas entraver la suite du traitement
                        nOpeConditionIndex = nMinOpeConditionIndex;

                        if (nOpeConditionIndex > 0)
                        {   // On traite le premier opérateur de comparaison trouvé
                            dbExpressionValue = EXP_ERROR_CODE;
                            dbLeftNumber = ComputeOperand(sExpression, nOpeConditionIndex, ref nStartingLeftPosition, true, bBoolean);
                            dbRightNumber = ComputeOperand(sExpression, nOpeConditionIndex, ref nStartingRightPosition, false, bBoolean);
                            if (dbLeftNumber != EXP_ERROR_CODE && dbRightNumber != EXP_ERROR_CODE)
                            {   // Vérification qu'on a des opérandes correctes sinon on ne calcule rien
                                 if (nOpeConditionIndex == nOperatorIndex)
                                    dbExpressionValue = (dbLeftNumber == dbRightNumber) ? 1 : 0 ;
                                else if (nOpeConditionIndex == nGreaterIndex)
                                    dbExpressionValue = (dbLeftNumber > dbRightNumber) ? 1 : 0 ;
                                else if (nOpeConditionIndex == nLowerIndex)
                                    dbExpressionValue = (dbLeftNumber < dbRightNumber) ? 1 : 0 ;
                                else if (nOpeConditionIndex == nGreaterEqualIndex)
                                    dbExpressionValue = (dbLeftNumber >= dbRightNumber) ? 1 : 0 ;
                                else if (nOpeConditionIndex == nLowerEqualIndex)
                                    dbExpressionValue = (dbLeftNumber <= dbRightNumber) ? 1 : 0 ;
                                else if (nOpeConditionIndex == nDifferentIndex)
                                    dbExpressionValue = (dbLeftNumber != dbRightNumber) ? 1 : 0;
                            }

                            // nOperatorIndex now points at the operator actually used, which keeps
                            // the loop test and the splice below in step.
                            nOperatorIndex = nOpeConditionIndex;
                         }
                    }
                }
                if (nOperatorIndex >= 0 && dbExpressionValue != EXP_ERROR_CODE)
                {   // On a donc un calcul de fait on a donc un sous expression en moins à traiter !
                    // The text from nStartingLeftPosition up to nStartingRightPosition is replaced
                    // by the result, formatted with the current culture. When both operands ran to
                    // the string edges these positions are 0 and the length, so the whole text
                    // collapses to one number.
                    string sLeftExpression = sExpression;
                    string sRightExpression = sExpression;
                    if (nStartingLeftPosition > 0)
                        sLeftExpression = sLeftExpression.Substring(0, nStartingLeftPosition);
                    else
                        sLeftExpression = "";

                    if (nStartingRightPosition <= sRightExpression.Length)
                        sRightExpression = sRightExpression.Substring(nStartingRightPosition);
                    else
                        sRightExpression = "";

                    sExpression = string.Format("{0}{1}{2}", sLeftExpression, dbExpressionValue, sRightExpression);
                }
                else // Aucun signe on recherche donc le '#' 
                {
                        // Reached when no operator was found or an operand failed, so the text
                        // should be a single term such as "#40003" or "-#40003". Everything after
                        // '#' is the key: a table entry takes precedence over a register, and any
                        // '-' in the text negates the value.
                        int nRegPosition = sExpression.IndexOf('#', 0);
                        int nValuePos = 0;
                        if (nRegPosition >= 0)
                        {
                            short nSignOp = 1;
                            if (sExpression.IndexOf('-', 0) >= 0)
                                nSignOp = -1;
                            sExpression = sExpression.Substring(nRegPosition + 1);
                            if (m_mapInternalParameters.ContainsKey(sExpression))
                                nValuePos = Convert.ToInt32(m_mapInternalParameters[sExpression]);
                            else
                                m_dataTAC.GetRegisterValue(ref nValuePos, Convert.ToUInt16(sExpression), false);
                            // The loop stops after this pass either way, because no operator was
                            // found or the error value is set.
                            sExpression = string.Format("{0}", nValuePos * nSignOp);
                        }
                }
            }
            // The final text is parsed with the current culture and truncated toward zero by the
            // int cast. Example: "7/2" ends as "3.5" and returns 3. On failure the sentinel is
            // returned cast to int.
            if (dbExpressionValue != (double)EXP_ERROR_CODE)
                return (int)Convert.ToDouble(sExpression);
            else
                return (int) EXP_ERROR_CODE;
        }

        public string GetNameTextID()
        {
            // Raw, untranslated key, used for the internal table and for resource lookup.
            return this.m_sNameTextID ;
        }

        /// <summary>
        /// Parses the finished edit. For non-TEXT types one leading and one trailing separator are
        /// dropped, so "12." becomes "12". VALUE text is converted to a raw value and clamped to
        /// the limits. An empty VALUE entry reprints the current EDITING_VALUE, so only clamping
        /// can change it. Other types just store the text in VALUE_TEXT for UpdateValueFromEditing.
        /// </summary>
        public void UpdateEditedValue( string sEditedValue )
        {
            char cValueSeparator = (m_type == PARAMETER_TYPE.VALUE) ? Convert.ToChar(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator) : '.';
            if (this.TYPE != PARAMETER_TYPE.TEXT)
            {   // On retire le '.' et la ',' s'il se trouve en premier ou en dernier caractère de la chaine
                if (sEditedValue.Length > 0 && sEditedValue[0] == cValueSeparator)
                    sEditedValue = sEditedValue.Substring(1);
                if (sEditedValue.Length > 0 && sEditedValue[sEditedValue.Length - 1] == cValueSeparator)
                    sEditedValue = sEditedValue.Substring(0, sEditedValue.Length - 1);
            }
            if (this.TYPE == PARAMETER_TYPE.VALUE)
            {
                if (sEditedValue == "")
                    sEditedValue = this.PrintValue(false, this.EDITING_VALUE);
                // nMin is reused for the maximum. Each limit applies only when GetLimitValue
                // returns true, so an empty or unreadable limit leaves that side open.
                int nMin = 0;
                int editValue = m_dataTAC.ConvertExpressionToDataValue(sEditedValue, m_valueType);
                // Stored before clamping, so the value is set even when neither limit applies.
                this.EDITING_VALUE = editValue;
                if( GetLimitValue(ref nMin, false))
                    this.EDITING_VALUE = Math.Max(nMin, editValue);
                if( GetLimitValue(ref nMin, true))
                    this.EDITING_VALUE = Math.Min(nMin, this.EDITING_VALUE);
            }
            else
                this.m_sValueText = sEditedValue ;
        }

        /// <summary>
        /// Formats the parameter for display. When a non-TEXT register read fails and editedData
        /// uses the same register, the edited copy's raw value and text stand in for the device
        /// value. VALUE uses DataTAC's conversion plus an optional unit, DISCRETE shows the
        /// matching label, IP re-reads its registers, and TEXT shows its table entry.
        /// </summary>
        public string GetPrintedValue(bool bWithUnit, ShowDataTAC editedData = null)
        {
            string sValue = "" ;
            int nValue = 0 ;
            // For TEXT the || short-circuits, so GetValue(ref) is not called and the fallback
            // never applies.
            if (!(this.TYPE == PARAMETER_TYPE.TEXT || GetValue(ref nValue)) && editedData != null && this.REGISTER == editedData.REGISTER)
            {
                nValue = editedData.EDITING_VALUE;
                sValue = editedData.m_sValueText;
            }
            if (this.TYPE == PARAMETER_TYPE.VALUE)
            {
                string sUnit = GetPrintedUnit();
                sValue = m_dataTAC.ConvertDataValueToExpression(m_valueType, nValue);
                if (bWithUnit)
                    sValue += string.Format(" {0}", sUnit);
            }
            else if (this.TYPE == PARAMETER_TYPE.DISCRETE)
            {
                // A value with no matching label leaves sValue empty or at the edited text, for
                // example raw 5 when only 0 and 1 are listed.
                foreach (KeyValuePair<string, ushort> KEY in this.GetDiscreteValues())
                {
                    if (KEY.Value == nValue)
                    {
                        sValue = KEY.Key;
                        break;
                    }
                }
            }
            else if (this.TYPE == PARAMETER_TYPE.IP)
                sValue = this.GetValue();
            else if (this.TYPE == PARAMETER_TYPE.TEXT)
                sValue = GetInternalValue(m_sNameTextID);

            return sValue;
        }

        public string PrintValue(bool bWithUnit, int nValue)
        {
            // Formats the given raw value, not the stored one; every other type returns "".
            // UpdateEditedValue calls it without a unit to refill an empty entry.
            if (this.TYPE == PARAMETER_TYPE.VALUE)
            {
                string sValue = m_dataTAC.ConvertDataValueToExpression(m_valueType, nValue);
                if (!bWithUnit)
                    return sValue;
                else
                    return sValue + string.Format(" {0}", GetPrintedUnit());
            }
            return "";
        }

        public string GetPrintedUnit()
        {
            // Value types not listed return "". Time and date units come from localized resources,
            // and the rest are fixed strings.
            string sUnit = "" ;
			// Airflow and the supply fan setpoint are checked with separate ifs, not else-if, so the
			// chain that follows still runs for them. No later branch matches those types, so their
			// units are kept.
			if (m_valueType == DataTAC.VALUE_TYPE.AIRFLOW) 
				m_dataTAC.GetFlowUnit(ref sUnit);
            if (m_valueType == DataTAC.VALUE_TYPE.FAN_SETPOINT_SUP)
                sUnit = m_dataTAC.GetFlowSetpointUnit( 1 ) ;
            if (m_valueType == DataTAC.VALUE_TYPE.FAN_SETPOINT_EXH)
                sUnit = m_dataTAC.GetFlowSetpointUnit( 3 );
            else if (m_valueType == DataTAC.VALUE_TYPE.PERCENT)
                sUnit = "%" ;
            else if (m_valueType == DataTAC.VALUE_TYPE.PRESSURE_CP || m_valueType == DataTAC.VALUE_TYPE.PRESSURE )
                sUnit = "Pa" ;
            else if (m_valueType == DataTAC.VALUE_TYPE.TEMPERATURE )
                sUnit = "°C" ;
            else if (m_valueType == DataTAC.VALUE_TYPE.VOLT )
                sUnit = "V" ; 
            else if (m_valueType == DataTAC.VALUE_TYPE.YEAR )
                sUnit = Properties.Resources.ID_YEAR ;
            else if (m_valueType == DataTAC.VALUE_TYPE.MONTH )
                sUnit = Properties.Resources.ID_MONTH ;
            else if (m_valueType == DataTAC.VALUE_TYPE.DAY)
                sUnit = Properties.Resources.ID_DAY ;
            else if (m_valueType == DataTAC.VALUE_TYPE.HOUR )
                sUnit = Properties.Resources.ID_HOUR ;
            else if (m_valueType == DataTAC.VALUE_TYPE.MINUTE )
                sUnit = Properties.Resources.ID_MINUTE ;
            else if (m_valueType == DataTAC.VALUE_TYPE.SECOND )
                sUnit = Properties.Resources.ID_SECOND ;
            else if (m_valueType == DataTAC.VALUE_TYPE.RPM || m_valueType == DataTAC.VALUE_TYPE.TENTH_RPM )
                sUnit = "RPM" ;
            return sUnit ;
        }

        /// <summary>
        /// Collects the operand on one side of the operator at nIndexOperand and evaluates it
        /// through ComputeExpression. It walks outward one character per step, keeping every
        /// non-space character until the string edge or a parenthesis. nIndexStart receives where
        /// the consumed text begins on the left, or where the remaining text resumes on the right,
        /// for the splice in ComputeExpression.
        /// </summary>
        private static double ComputeOperand(string sExpression, int nIndexOperand, ref int nIndexStart, bool bLeft, bool bBoolean)
        {
			double dbResultOperand = EXP_ERROR_CODE;

            // i1 is the distance from the operator and i2 the direction sign: positions are
            // nIndexOperand - i1*i2, so 1 walks left and -1 walks right. i0 adjusts the returned
            // start so that a left operand starts at its first character and a right operand ends
            // just past its last.
            short i1 = 1;
            short i2 = 1;
            short i0 = 1;
            short nNewValueIndex = -1;
            // On calcul l'incrément suivant le sens de la recherche
            if (!bLeft)
            { // On parcourt l'expression de gauche à droite
                i2 = -1;
                i0 = 0;
            }

            char c = ' ';
            string sOperand = "";
            // On se déplace dans l'expression
            while (nIndexOperand - i1 * i2 < sExpression.Length && nIndexOperand - i1 * i2 >= 0)
            {
                c = sExpression[nIndexOperand - i1 * i2];
                if (c == '(' || c == ')' )
                {   // Gerer parenthèses
                    short nCountOpenParenthesis = 0;
                    short nDeltaIndex = 1;
                    // The operator sits inside a group when the walk meets that group's opening
                    // paren going left or its closing paren going right. The text between paren
                    // and operator is the operand, and i0 is lowered so the paren is consumed too.
                    // In "(1+2)*3" the left operand of '+' is "1" and the splice starts at the
                    // '('.
                    if (c == '(' && bLeft || c == ')' && !bLeft)
                    {   // Prendre le première parenthèse pour la gauche
                        
                        string sExpResult;
                        if (bLeft)
                            sExpResult = sExpression.Substring(nIndexOperand - (i1 - 1) * i2, i1 - 1);
                        else
                            sExpResult = sExpression.Substring(nIndexOperand + 1, i1 - 1);

                        i0--;
                        dbResultOperand = ComputeExpression(sExpResult, bBoolean);
                        if (dbResultOperand == (int)EXP_ERROR_CODE)
                            return EXP_ERROR_CODE;
                        sOperand = string.Format("{0:0.0}", dbResultOperand);
                        break;
                    }
                    char next;
                    // Otherwise the paren opens a nested group in the walking direction. This loop
                    // finds its partner, counting deeper groups so that "((a))" matches the outer
                    // pair, and the group's inner text is evaluated recursively.
                    while (nIndexOperand - i1 * i2 - nDeltaIndex * i2 < sExpression.Length && nIndexOperand - i1 * i2 - nDeltaIndex * i2 >= 0)
                    {
                        next = sExpression[nIndexOperand - i1 * i2 - nDeltaIndex * i2];

                        if ((next == ')' && bLeft) || (next == '(' && !bLeft))
                        {
                            nCountOpenParenthesis++;
                            // Il y a des parenthèses qui sont ouvertes donc on n'est pas à la fin de la parenthèse la plus proche
                        }
                        else if ((next == '(' && bLeft) || (next == ')' && !bLeft))
                        {
                            if (nCountOpenParenthesis == 0)
                            {   // On a trouvé la fin de la sous expression on sauvegarde la sous expression
                                dbResultOperand = ComputeExpression(sExpression.Substring(bLeft ? nIndexOperand - i1 - nDeltaIndex + 1 : nIndexOperand + i1 + 1, nDeltaIndex - 1), bBoolean);
                                if (dbResultOperand == (int)EXP_ERROR_CODE)
                                    return EXP_ERROR_CODE;
                                // The terms gathered before the group stay in the operand, beside its value.
                                sOperand = bLeft ? string.Format("{0:0.0}", dbResultOperand) + sOperand : sOperand + string.Format("{0:0.0}", dbResultOperand);
                                // Marks the '(' for a left operand, or the character after ')' for
                                // a right one, so the whole group is replaced.
                                nNewValueIndex = (short)(bLeft ? nIndexOperand - i1 - nDeltaIndex : nIndexOperand - (i1 + 1) * i2 + nDeltaIndex);
                                break;
                            }
                            // Le parenthèse qui vient d'être fermée clôture une des parenthèses que nous avons ouverte
                            nCountOpenParenthesis--;
                        }
                        nDeltaIndex++;
                    }
                    // A matched group ends the walk at once; an unmatched paren leaves the error
                    // value and aborts.
                    if (dbResultOperand != EXP_ERROR_CODE)
                        break;
                    else
                        return EXP_ERROR_CODE;
                }
                // Characters are prepended when walking left, so the operand keeps its original
                // order.
                if (c != ' ')
                {
                    if (!bLeft)
                        sOperand += c;
                    else
                        sOperand = c + sOperand;
                }
                i1++;
            }

            // The collected text or the formatted group value is evaluated again, so operands that
            // are themselves expressions, such as "#40550" or "b*c", reduce to a number.
            dbResultOperand = ComputeExpression(sOperand, bBoolean);

            if (dbResultOperand == (int)EXP_ERROR_CODE)
                return EXP_ERROR_CODE;

            nIndexStart = nNewValueIndex >= 0 ? nNewValueIndex : nIndexOperand - (i1 - i0) * i2;
 
            return dbResultOperand;
        }

        /// <summary>
        /// Translates one resource ID, or several joined with '+', so "ID_A+ID_B" becomes both
        /// texts separated by a space. Each ID is trimmed before lookup in the resource culture,
        /// and an ID without a resource is shown as itself. A missing resource manifest appends the
        /// whole input string instead.
        /// </summary>
        public static string GetTextTranslated(string sTextID)
        {
            // Séparation du groupe d'ID par le séparateur '+'
            string[] arrTextID = sTextID.Split('+');
            string sTranslatedText = "";
            foreach (string sTranslateID in arrTextID)
            {
                // A space is added only once some text has accumulated, so the result has no
                // leading space.
                if (sTranslatedText != "")
                    sTranslatedText += ' ';
                try {
                    // On supprime les espaces inutiles
                    string sTranslatedTextTemp = TAC_PC_UI.Properties.Resources.ResourceManager.GetString(sTranslateID.Trim(), Properties.Resources.Culture);
                    if( sTranslatedTextTemp == null)
                        sTranslatedTextTemp = sTranslateID; // Problème de récupération des localisations, on affiche l'ID !
                    sTranslatedText += sTranslatedTextTemp.Trim();
                } catch (ArgumentNullException) {
                } catch (InvalidOperationException) {
                } catch (System.Resources.MissingManifestResourceException) {
                    sTranslatedText += sTextID;
                } catch (System.Resources.MissingSatelliteAssemblyException) {
                }
                // Keeps the result non-empty when a caught exception added nothing.
                if( sTranslatedText == null || sTranslatedText == "" )
                    sTranslatedText += sTranslateID;
            }
            return sTranslatedText;
        }
    }
}
