/*
 * Extends Dapper's multi-mapping to eight, nine and ten types per row. Each overload lists its
 * type arguments in an array and passes that array to Dapper's Type[] overload of Query. It wraps
 * the typed map in a callback over the object[] that Dapper builds for each row. All other
 * arguments pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace VALRITO.Libraries.Common.Sql.DAL.Dapper
{
    /// <summary>
    /// Multi-mapping queries with more input types than Dapper's own overloads (up to 7). Each
    /// row is split on splitOn into the types in order and passed to map.
    /// </summary>
    public static class SqlMapperExtensions
    {
        public static IEnumerable<TReturn> Query<TFirst, TSecond, TThird, TFourth, TFifth, TSixth, TSeventh, TEighth, TReturn>(
            this IDbConnection cnn, string sql, Func<TFirst, TSecond, TThird, TFourth, TFifth, TSixth, TSeventh, TEighth, TReturn> map,
            object param = null, IDbTransaction transaction = null, bool buffered = true, string splitOn = "Id", int? commandTimeout = null, CommandType? commandType = null)
        {
            // The array order decides the split: o[i] in the callback below is the object Dapper
            // built for types[i], so the casts must follow the same order. Eight types need seven
            // split points. With the default "Id", every column named Id starts the next object; a
            // comma-separated splitOn names a different column for each split.
            var types = new[] { typeof(TFirst), typeof(TSecond), typeof(TThird), typeof(TFourth), typeof(TFifth), typeof(TSixth), typeof(TSeventh), typeof(TEighth) };
            // With buffered true, all rows are mapped into a list before this returns. With false,
            // they are mapped as the caller enumerates, so the connection must stay open until
            // enumeration ends.
            return global::Dapper.SqlMapper.Query(cnn, sql, types,
                o => map((TFirst)o[0], (TSecond)o[1], (TThird)o[2], (TFourth)o[3], (TFifth)o[4], (TSixth)o[5], (TSeventh)o[6], (TEighth)o[7]),
                param, transaction, buffered, splitOn, commandTimeout, commandType);
        }

        /// <summary>
        /// Same as the eight-type overload, with a ninth type cast from index 8.
        /// </summary>
        public static IEnumerable<TReturn> Query<TFirst, TSecond, TThird, TFourth, TFifth, TSixth, TSeventh, TEighth, TNinth, TReturn>(
            this IDbConnection cnn, string sql, Func<TFirst, TSecond, TThird, TFourth, TFifth, TSixth, TSeventh, TEighth, TNinth, TReturn> map,
            object param = null, IDbTransaction transaction = null, bool buffered = true, string splitOn = "Id", int? commandTimeout = null, CommandType? commandType = null)
        {
            var types = new[] { typeof(TFirst), typeof(TSecond), typeof(TThird), typeof(TFourth), typeof(TFifth), typeof(TSixth), typeof(TSeventh), typeof(TEighth), typeof(TNinth) };
            return global::Dapper.SqlMapper.Query(cnn, sql, types,
                o => map((TFirst)o[0], (TSecond)o[1], (TThird)o[2], (TFourth)o[3], (TFifth)o[4], (TSixth)o[5], (TSeventh)o[6], (TEighth)o[7], (TNinth)o[8]),
                param, transaction, buffered, splitOn, commandTimeout, commandType);
        }

        /// <summary>
        /// Same again with ten types, the last cast from index 9.
        /// </summary>
        public static IEnumerable<TReturn> Query<TFirst, TSecond, TThird, TFourth, TFifth, TSixth, TSeventh, TEighth, TNinth, TTenth, TReturn>(
            this IDbConnection cnn, string sql, Func<TFirst, TSecond, TThird, TFourth, TFifth, TSixth, TSeventh, TEighth, TNinth, TTenth, TReturn> map,
            object param = null, IDbTransaction transaction = null, bool buffered = true, string splitOn = "Id", int? commandTimeout = null, CommandType? commandType = null)
        {
            var types = new[] { typeof(TFirst), typeof(TSecond), typeof(TThird), typeof(TFourth), typeof(TFifth), typeof(TSixth), typeof(TSeventh), typeof(TEighth), typeof(TNinth), typeof(TTenth) };
            return global::Dapper.SqlMapper.Query(cnn, sql, types,
                o => map((TFirst)o[0], (TSecond)o[1], (TThird)o[2], (TFourth)o[3], (TFifth)o[4], (TSixth)o[5], (TSeventh)o[6], (TEighth)o[7], (TNinth)o[8], (TTenth)o[9]),
                param, transaction, buffered, splitOn, commandTimeout, commandType);
        }
    }
}
