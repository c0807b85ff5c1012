using System;

namespace BrideVo.Common
{
    /// <summary>
    /// EL類型的名稱定義
    /// </summary>
    public enum ELType
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 數字
        /// 以一般小數位來表示，可代入大多數的EL系統函數。
        /// </summary>
        Numeric = 1,
        /// <summary>
        /// 真偽
        /// 可以回答YES或NO的欄位，是EL、LO兩大語言下使用的基礎邏輯型態。大多數的EL系統函數都可以填入。
        /// </summary>
        TrueFalse = 2,

        /// <summary>
        /// 字串
        /// 單純的文字欄位，字數使用上限為254個字。
        /// </summary>
        String = 3,

        /// <summary>
        /// 檔案
        /// 指向其他檔案路徑，如該路徑的路徑部分沒有指定，會視為存放於使用者個別的Plot資料夾中。
        /// </summary>
        File = 25
    }

    /// <summary>
    /// 腳本執行型態（法）
    /// </summary>
    public enum ELExecType
    {
        /// <summary>
        /// 不需執行
        /// </summary>
        None = 0,
        /// <summary>
        /// 系統自動執行
        /// </summary>
        Auto = 1,
        /// <summary>
        /// 使用者單次執行
        /// </summary>
        Simple = 2,
        /// <summary>
        /// 使用者週期性執行
        /// </summary>
        Series =3
    }

    /// <summary>
    /// EL輸入類型
    /// </summary>
    public enum ELInputkindType
    {
        /// <summary>
        /// 无定义类型
        /// </summary>
        None = 0,
        /// <summary>
        /// 字典输入类型
        /// </summary>
        Dict = 1,
        /// <summary>
        /// 數字區間輸入類型
        /// </summary>
        NumRange = 2,
        /// <summary>
        /// 商品報價輸入類型
        /// </summary>
        SymbolPrice = 3,
        /// <summary>
        /// 時間區間輸入類型
        /// </summary>
        DateRange = 4,
        /// <summary>
        /// 交易所區間輸入類型
        /// </summary>
        ExchangeRange = 5
    }
}
