/*
 * Loads test case files into two parallel lists, one caseParser per file name, and looks cases up
 * by file name or by position. Load must run before any lookup, since both lists start null.
 */
using System;
using System.Collections;

namespace simiExecutEnviroment
{
    class caseManager
    {
        static ArrayList m_CaseList;
        static ArrayList m_CaseNameList;

        public static void Load(ArrayList caseFileNames)
        {
            // Each Load replaces both lists instead of appending.
            m_CaseList = new ArrayList();
            m_CaseNameList = new ArrayList();

            foreach (string filename in caseFileNames)
            {
                caseParser case1 = new caseParser();
                case1.Load(filename);
                m_CaseList.Add(case1);
                // The two lists are appended together, so a name's index is also its case's index.
                m_CaseNameList.Add(filename);
            }

        }

        public static ArrayList GetCases()
        {
            return m_CaseList;
        }

        public static caseParser GetCase(string filename)
        {
            int index = m_CaseNameList.IndexOf(filename);
            if (index >= 0 && index < m_CaseList.Count)
            {
                return m_CaseList[index] as caseParser;
            }
            return null;
        }

        public static caseParser GetCase(int index)
        {
            caseParser result = null;
            // Any index out of range, negative or too large, returns the first case; with no cases
            // loaded, index 0 itself throws.
            if (index < 0 || index > m_CaseList.Count - 1)
            {
                result = m_CaseList[0] as caseParser;
            }
            else
            {
                result = m_CaseList[index] as caseParser;
            }
            return result;
        }        
    }
}
