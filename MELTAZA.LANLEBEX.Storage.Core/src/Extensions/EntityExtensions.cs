/*
 * Uses reflection to return the value of the property marked with sqlite-net's PrimaryKey
 * attribute, or null when no property has it.
 */
using System.Linq;
using MELTAZA.LANLEBEX.Storage.Core.Entities;
using SQLite;

namespace MELTAZA.LANLEBEX.Storage.Core.Extensions
{
    public static class EntityExtensions
    {
        public static object GetPrimaryKey(this object entity)
        {
            object primaryKeyValue = null;
            foreach (var item in entity.GetType().GetProperties())
            {
                var annotation = item.GetCustomAttributes(true).FirstOrDefault(a => a is PrimaryKeyAttribute);

                if (annotation != null)
                {
                    // The loop does not stop at the first match, so if several properties are
                    // marked, the last one enumerated wins.
                    primaryKeyValue= item.GetValue(entity);
                }
            }

            return primaryKeyValue;
        }
    }
}
