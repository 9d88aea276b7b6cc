/*
 * Holds one named configuration entry as three strings and converts its text value into a typed
 * object when asked. getValue resolves the type name in Typer with Type.GetType and passes it to
 * ToType. ToType returns strings unchanged and, for any other type, calls that type's public
 * static one-argument Parse method through reflection.
 */
using System;

namespace Fetch.Common.FileTransport
{
    /// <summary>
    /// 系统配置项
    /// </summary>
    public class Configuration
    {
        #region 变量定义
        private string name;

        /// <summary>
        /// 配置名
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private string typer;

        /// <summary>
        /// 数据类型
        /// </summary>
        public string Typer
        {
            get { return typer; }
            set { typer = value; }
        }
        private string value;

        /// <summary>
        /// 配置值
        /// </summary>
        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// Values are stored as given; nothing is parsed or checked until getValue is called.
        /// </summary>
        public Configuration(string name, string typer, string value)
        {
            this.name = name;
            this.typer = typer;
            this.value = value;
        }
        #endregion

        #region 方法
        #region 获取用type表示的数据类型的配置值
        /// <summary>
        /// 获取用type表示的数据类型的配置值
        /// </summary>
        /// <returns></returns>
        public object getValue()
        {
            // The second argument true makes an unknown type name throw TypeLoadException instead
            // of returning null, so a bad Typer fails here rather than as a null reference inside
            // ToType.
            Type classType = Type.GetType(typer, true);
            return ToType(classType, value);
        }
        #endregion

        #region 用type表示的数据类型的配置值
        /// <summary>
        /// 用type表示的数据类型的配置值
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public object ToType(Type type, string value)
        {
            if (type == typeof(String))
                return value;
            System.Reflection.MethodInfo parse = null;

            // The loop stops at the first public static method named Parse with exactly one
            // parameter that GetMethods returns; for Int32, Parse(string) turns "42" into a boxed
            // 42.
            foreach (System.Reflection.MethodInfo item in type.GetMethods(
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.Static))
            {
                if (item.Name == "Parse" && item.GetParameters().Length == 1)
                {
                    parse = item;
                    break;
                }
            }
            if (parse == null)
            {
                throw new ArgumentException(
                    string.Format("类型: {0} 没有 Parse 静态方法，无法进行转换!", type));

            }
            // A value the chosen Parse rejects surfaces from Invoke as a TargetInvocationException
            // that wraps the parse error.
            return parse.Invoke(null, new object[] { value });

        }
        #endregion
        #endregion
    }
}
