/*
 * Holds the type codes that CDMDataShowAndEdit compares with CDMTypeAndPath.TypeName to pick a
 * reader; each "$" variant is a separate code that only matches where it is tested explicitly.
 */
using System.Windows.Forms;

namespace IE_WPF_WinForms
{
    class GlobalTools
    {
        public static string m_strTypeCodeZhu = "A21201";//主体结构柱
        public static string m_strTypeCodeLiang = "A21001";//主体结构梁
        public static string m_strTypeCodeLiangSpecial = "A21001$";//主体结构特殊梁
        public static string m_strTypeCodeBan = "A21101";//主体结构板
        public static string m_strTypeCodeBanSpecial = "A21101$";//主体结构特殊板
        public static string m_strTypeCodeQiang = "A21301";//主体结构墙
        public static string m_strTypeCodeQiangSpecial = "A21301$";//主体结构特殊墙
        public static string m_strTypeCodeLouti = "A21401";//主体结构楼梯
        public static string m_strTypeCodeZhuang = "A21601";//主体结构桩
    }
}
