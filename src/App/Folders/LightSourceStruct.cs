using System;

namespace App.Folders
{
    /// <summary>
    /// 光源结构体
    /// </summary>
    public class LightSource
    {
        /// <summary>
        /// X坐标
        /// </summary>
        public double PositionX;
        
        /// <summary>
        /// Y坐标
        /// </summary>
        public double PositionY;
        
        /// <summary>
        /// Z坐标（高度）
        /// </summary>
        public double PositionZ;
        
        /// <summary>
        /// 横向角度（X轴方向）
        /// </summary>
        public double Rotation;
        
        /// <summary>
        /// 矩形光源的另一边尺寸
        /// </summary>
        public double Length;
        
        /// <summary>
        /// 光源宽度（圆形光源为直径）
        /// </summary>
        public double Width;
        
        /// <summary>
        /// 发光高度（投影面积计算使用）
        /// </summary>
        public double Height;
        
        /// <summary>
        /// 是否为圆形光源
        /// </summary>
        public bool IsCircular;
        
        /// <summary>
        /// 光强分布函数
        /// 参数：
        /// - angle1: 与光轴的夹角（0°表示正下方）
        /// - angle2: 在垂直于光轴平面上的角度（0°表示横向角度方向）
        /// - 返回值：光强值，单位-坎德拉（cd）
        /// </summary>
        public Func<double, double, double> Pattern;
    }

    /// <summary>
    /// 观察点结构体
    /// </summary>
    public class Observer
    {
        /// <summary>
        /// X坐标
        /// </summary>
        public double PositionX;
        
        /// <summary>
        /// Y坐标
        /// </summary>
        public double PositionY;
        
        /// <summary>
        /// Z坐标
        /// </summary>
        public double PositionZ;
        
        /// <summary>
        /// 横向旋转角度
        /// </summary>
        public double Heading;
        
        /// <summary>
        /// 背景亮度（UGR计算使用）
        /// </summary>
        public double BackgroundLuminance;
    }
} 
