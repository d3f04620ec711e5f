namespace Zalbemex.DbTools.Common
{
    public static class CommonConst
    {
        /// <summary>
        /// Registry path of the tools' settings; a plugin's subkey name is appended to it.
        /// </summary>
        public static readonly string strOLAPDefaultRegPath = @"Software\Zalbemex\SqlTools\1.0\";
    }
}
