/*
 * Exception carrying only a fixed message that no command matches the action.
 */
using System;
namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Exceptions
{
    public class UnknownCommandException: Exception
    {
        public UnknownCommandException() : base("No command found for this action") 
        { 
        }
    }
}
