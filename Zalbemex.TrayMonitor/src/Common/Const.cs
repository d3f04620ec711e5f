/*
 * Holds three shared read-only strings used elsewhere: two registry subkey paths and one caption.
 */
namespace Zalbemex.Common
{
    internal class Const
    {
        public static readonly string CommonRegPath = @"Software\Zalbemex\SqlTools\1.0";     
        public static readonly string CommonRegPathDBA = @"Software\EvvaVo\EvvaVoUI\1.0";
        public static readonly string Caption = "EvvaVo Monitor";
      
       
       
    }
}
