/*
 * Defines the XML-serializable plot list and the single plot lines of a script. Plots carries a
 * change seed and returns its Plot children. A Plot holds a name, number, shift and display
 * settings. Equality and hashing use number alone, and CopyStyle carries appearance from one plot
 * into another.
 */
using System.Collections.Generic;
using BrideVo.Xml;

namespace BrideVo.Script.Property.Plot
{
    /// <summary>
    /// 腳本的繪圖清單
    /// </summary>
    public class Plots : XmlHelper.XmlSerializable
    {
        /// <summary>
        /// 繪圖有變動時更新，讓執行端重新初始化
        /// </summary>
        public string seed;

        public Plots()
        {
        }

        /// <summary>
        /// Hands rhs to the base copy constructor, then copies seed.
        /// </summary>
        public Plots(Plots rhs)
            : base(rhs)
        {
            seed = rhs.seed;
        }

        public List<Plot> GetPlotCollection()
        {
            return GetChilds<Plot>();
        }
    }

    /// <summary>
    /// 一條繪圖線（以編號區分）
    /// </summary>
    public class Plot : XmlHelper.XmlSerializable
    {
        public string name { get; set; }
        public ushort number { get; set; }
        public ushort shift { get; set; }
        public uint width { get; set; }
        public uint color { get; set; }
        public ushort point { get; set; }
        public short style { get; set; }
        public ushort axis { get; set; }
        public short DecimalFormat { get; set; }
        public short NumFormat { get; set; }
        public short pipPoint { get; set; }
        public string colorSection { get; set; }
        public bool offset { get; set; }
        public bool IsSetAxis { get; set; }

        public Plot()
        {
        }

        public Plot(string sName, ushort wNumber, ushort wShift, uint dwWidth, uint dwColor, ushort wPoint, short nStyle, ushort wAxis,
            short nDecimalFormat, short nNumFormat, short nPipPoint, string sColorSection, bool bOffset)
        {
            name = sName;
            number = wNumber;
            shift = wShift;
            width = dwWidth;
            color = dwColor;
            point = wPoint;
            style = nStyle;
            axis = wAxis;
            DecimalFormat = nDecimalFormat;
            NumFormat = nNumFormat;
            pipPoint = nPipPoint;
            colorSection = sColorSection;
            offset = bOffset;
        }

        /// <summary>
        /// 保留使用者設定過的外觀
        /// </summary>
        public void CopyStyle(Plot rhs)
        {
            // Only appearance is copied; name, number, shift, the number formats, pipPoint and
            // offset stay as they are in this plot.
            width = rhs.width;
            color = rhs.color;
            point = rhs.point;
            style = rhs.style;
            colorSection = rhs.colorSection;
            // When IsSetAxis is true this plot keeps its own axis; otherwise it takes rhs.axis.
            if (!IsSetAxis)
                axis = rhs.axis;
        }

        public override bool Equals(XmlHelper.XmlSerializable obj)
        {
            var plot = obj as Plot;
            // A null or non-Plot argument gives false. Other fields are ignored, so two plots
            // numbered 3 with different names are equal.
            return plot != null && plot.number == number;
        }

        public override int GetHashCode()
        {
            // number widens to int unchanged, so plots that are equal always hash the same.
            return number;
        }
    }
}
