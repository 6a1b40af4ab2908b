// Stand-in for SQLiteNetExtensions and SQLiteNetExtensions.Async (not served here): a small
// replacement on top of sqlite-net-pcl with only the relationship members that ApiModel calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4
    }

    // Relationship properties are not columns: sqlite-net-pcl leaves IgnoreAttribute properties out of the table.
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ManyToOneAttribute : IgnoreAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public Type ForeignType { get; }

        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }
    }
}

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        // The column of childType that holds the primary key of parentType.
        internal static PropertyInfo ForeignKeyTo(Type childType, Type parentType)
        {
            return childType.GetProperties().First(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == parentType);
        }

        internal static Type ListItemType(PropertyInfo p)
        {
            return p.PropertyType.GetGenericArguments()[0];
        }

        internal static List<object> ChildrenOf(SQLiteConnection conn, object element, PropertyInfo oneToMany)
        {
            Type type = element.GetType();
            TableMapping childMap = conn.GetMapping(ListItemType(oneToMany));
            string fk = childMap.FindColumnWithPropertyName(ForeignKeyTo(childMap.MappedType, type).Name).Name;
            object pk = conn.GetMapping(type).PK.GetValue(element);
            return conn.Query(childMap, $"select * from \"{childMap.TableName}\" where \"{fk}\" = ?", pk);
        }

        public static void GetChildren(this SQLiteConnection conn, object element)
        {
            foreach (PropertyInfo p in element.GetType().GetProperties())
            {
                object related = null;
                if (p.GetCustomAttribute<OneToManyAttribute>() != null)
                {
                    IList list = (IList)Activator.CreateInstance(p.PropertyType);
                    foreach (object child in ChildrenOf(conn, element, p))
                        list.Add(child);
                    related = list;
                }
                else if (p.GetCustomAttribute<ManyToOneAttribute>() != null)
                {
                    object key = ForeignKeyTo(element.GetType(), p.PropertyType).GetValue(element);
                    related = key == null ? null : conn.Find(key, conn.GetMapping(p.PropertyType));
                }
                else continue;

                p.SetValue(element, related);
            }
        }
    }
}

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class AsyncExtensions
    {
        /// <summary>
        /// Unlike the library's method, this one takes no recursive argument.
        /// </summary>
        public static async Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object primaryKey) where T : new()
        {
            T result = default(T);
            await conn.RunInTransactionAsync(c =>
            {
                result = c.Get<T>(primaryKey);
                c.GetChildren(result);
            });
            return result;
        }

        // Reads one level of children: ApiModel asks for no recursive read.
        public static async Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
        {
            List<T> result = null;
            await conn.RunInTransactionAsync(c =>
            {
                var query = c.Table<T>();
                result = (filter == null ? query : query.Where(filter)).ToList();
                foreach (T element in result)
                    c.GetChildren(element);
            });
            return result;
        }

        // Deletes the element; recursive also deletes its OneToMany children marked CascadeDelete.
        public static void Delete(this SQLiteConnection conn, object element, bool recursive)
        {
            if (recursive)
            {
                foreach (PropertyInfo p in element.GetType().GetProperties())
                {
                    var oneToMany = p.GetCustomAttribute<OneToManyAttribute>();
                    if (oneToMany == null || !oneToMany.CascadeOperations.HasFlag(CascadeOperation.CascadeDelete))
                        continue;
                    foreach (object child in ReadOperations.ChildrenOf(conn, element, p))
                        conn.Delete(child, true);
                }
            }
            conn.Delete(element);
        }

        public static Task DeleteAsync(this SQLiteAsyncConnection conn, object element, bool recursive)
        {
            return conn.RunInTransactionAsync(c => c.Delete(element, recursive));
        }

        public static Task DeleteAllAsync(this SQLiteAsyncConnection conn, IEnumerable objects)
        {
            return conn.RunInTransactionAsync(c =>
            {
                foreach (object o in objects)
                    c.Delete(o);
            });
        }
    }
}
