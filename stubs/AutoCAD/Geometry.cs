// AutoCAD API 的替身：几何、颜色、运行时与缩略图，只含本项目调用的成员。
using System;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>
    /// 三维点
    /// </summary>
    public struct Point3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}

namespace Autodesk.AutoCAD.Colors
{
    /// <summary>
    /// 颜色
    /// </summary>
    public class Color
    {
        public System.Drawing.Color ColorValue { get; private set; }

        public static Color FromColor(System.Drawing.Color color) => new() { ColorValue = color };
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>
    /// 命令标志
    /// </summary>
    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        UsePickSet = 0x20000
    }

    /// <summary>
    /// 标记一个 AutoCAD 命令
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public string GlobalName { get; }
        public CommandFlags Flags { get; }

        public CommandMethodAttribute(string globalName, CommandFlags flags = CommandFlags.Modal)
        {
            GlobalName = globalName;
            Flags = flags;
        }
    }

    /// <summary>
    /// 插件入口，AutoCAD 加载程序集时调用 Initialize
    /// </summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>
    /// AutoCAD 的异常
    /// </summary>
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// 运行时类型信息
    /// </summary>
    public class RXClass
    {
        public string Name { get; }
        public string DxfName { get; }

        internal RXClass(Type type)
        {
            Name = "AcDb" + type.Name;
            DxfName = type.Name.ToUpperInvariant();
        }
    }

    public static class RXObject
    {
        /// <summary>
        /// Builds both names from the .NET type name alone. This differs from AutoCAD, whose
        /// registered names need not match the type: its Polyline class has the DXF name
        /// LWPOLYLINE, while this stub gives POLYLINE.
        /// </summary>
        public static RXClass GetClass(Type type) => new(type);
    }
}

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        /// <summary>
        /// 没有渲染器，不生成图像，返回 IntPtr.Zero
        /// </summary>
        public static IntPtr GetBlockImage(DatabaseServices.ObjectId blockId, int width, int height, Colors.Color backgroundColor) => IntPtr.Zero;
    }
}
