using System;
using System.Reflection;

namespace Calsatra.SeaConfig.StndApp
{
    public class AssemblyInfo
    {
        /// <summary>
        ///     Get the version of the calling executable-program assembly
        /// </summary>
        public static Version Version => Assembly.GetCallingAssembly().GetName().Version;

        public static string Title
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title.Length > 0)
                    {
                        return titleAttribute.Title;
                    }
                }
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }


        public static string Description
        {
            get
            {
                Assembly assembly = Assembly.GetCallingAssembly();
                object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;

            }
        }


        public static string ProductName
        {
            get
            {
                Assembly assembly = Assembly.GetCallingAssembly();
                object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }


        public static string CopyrightHolder
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyCopyrightAttribute copyrightAttribute = (AssemblyCopyrightAttribute)attributes[0];
                    return copyrightAttribute.Copyright;
                }
                return "";
            }
        }


        public static string CompanyName
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyCompanyAttribute companyAttribute = (AssemblyCompanyAttribute)attributes[0];
                    return companyAttribute.Company;
                }
                return "";
            }
        }
    }
}
