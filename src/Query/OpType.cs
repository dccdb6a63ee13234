/*
 * Numbers query filter operators by group, each group in its own hex digit, with a mask member for
 * the simple, string and date groups.
 */
namespace VALRELIO.Runtime.WebUI.Query
{
    public enum OpType
    {
        #region 简单属性
        /// <summary>
        /// 简单操作运算/排除符掩码(无修饰的操作符掩码为0000 1111)
        /// </summary>
        SimpleOpMask = 0xF, //0000 1111
        /// <summary>
        /// Values inside a group count up and are not single bits: Eq | NEq gives 0x3, which is Gt.
        /// </summary>
        Eq = 0x1,//0000 0001
        NEq = 0x2,//0000 0010
        Gt = 0x3,
        Ge = 0x4,
        Lt = 0x5,
        Le = 0x6,
        IsN = 0x7,
        In = 0x8,
        #endregion

        #region 字符操作
        /// <summary>
        /// 字符运算符/排除符掩码(字符串操作符掩码为0x1111 0000)
        /// </summary>
        LikeOpMask = 0xF0, //0x0000 11110000
        Lk = 0x10,
        Llk = 0x20,
        Rlk = 0x30,
        #endregion

        #region 日期操作
        /// <summary>
        /// DateTime操作掩码(00001111 00000000)
        /// </summary>
        DateOpMask = 0xF00, 
        Dte = 0x100, //必须为[2012-1-1到2012-4-1)
        Dts = 0x200,
        #endregion

        #region 函数操作
        /// <summary>
        /// function操作(00010000 00000000)
        /// </summary>
        Func = 0x1000, //对后面字符串部分进行解析，解析图为属性.操作
        RawExpr = 0x2000, 
        #endregion

        #region 数组操作
        /// <summary>
        /// Contains equals 0xF0000, which covers every bit of this group, so AnyIn &amp; Contains
        /// gives AnyIn.
        /// </summary>
        Contains = 0xF0000,
        AnyIn = 0x10000,
        AllIn = 0x20000
        #endregion
    }
}
