/*
 * Copies values between objects by property name, turning protobuf-shaped values into types the
 * caller chooses. The constructor captures three factory delegates in a table of converters keyed
 * by source and target type. CopyProperties walks the source properties, and ConvertValue looks up
 * that table for each value.
 */
using VALRAVIA.RIS.Protocol.v1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Google.Protobuf.Collections;

namespace VALRAVIA.RIS.Protocol
{
    public class MessageMapper<TPermissionType, TListenEndPoint>
    {
        /// <summary>
        /// Each entry holds the exact runtime type of a source value, the destination property
        /// type, and the function that turns one into the other.
        /// </summary>
        private readonly List<Tuple<Type, Type, Func<object, object>>> _ValueConverters = new List<Tuple<Type, Type, Func<object, object>>>();

        public MessageMapper(Func<string, TPermissionType> risPermissionFactory, Func<string, string, TPermissionType> risDataSetPermissionFactory, Func<string, int, string, string, string, TListenEndPoint> listenEndPointFactory)
        {
            _ValueConverters.Add(new Tuple<Type, Type, Func<object, object>>(typeof(v1.PermissionAssignments), typeof(TPermissionType[]), (value) =>
            {
                var risValue = (v1.PermissionAssignments)value;

                var permissions = risValue
                    .Permissions
                    .Select(pa => risPermissionFactory($"{pa.Permission.ToString()}Permission"));

                var dataSetPermissions = risValue
                    .DataSetPermissions
                    .Select(pa => risDataSetPermissionFactory($"{pa.Permission.ToString()}Permission", pa.DataSetIdentifier));

                // Plain permissions come first, then data-set ones. Two plain assignments and one
                // data-set assignment give an array of three, with the data-set one last.
                return permissions
                    .Concat(dataSetPermissions)
                    .ToArray();
            }));
            _ValueConverters.Add(new Tuple<Type, Type, Func<object, object>>(typeof(Google.Protobuf.Collections.RepeatedField<string>), typeof(string[]), (value) =>
            {
                return ((Google.Protobuf.Collections.RepeatedField<string>)value).ToArray();
            }));
            _ValueConverters.Add(new Tuple<Type, Type, Func<object, object>>(typeof(Google.Protobuf.Collections.RepeatedField<ListenEndPoint>), typeof(TListenEndPoint[]), (value) =>
            {
                return ((RepeatedField<ListenEndPoint>)value)
                    .Select(x => listenEndPointFactory(x.Address, x.Port, x.NetworkInterfaceCard, x.SslCertificateFilename, x.SslCertificatePassword))
                    .ToArray();
            }));
        }

        public void CopyProperties(object source, object destination)
        {
            foreach (var risProperty in source.GetType().GetProperties())
            {
                var targetProperty = destination.GetType().GetProperty(risProperty.Name);
                // Source properties with no same-named destination property are skipped.
                if (targetProperty != null)
                {
                    var convertedValue = this.ConvertValue(risProperty.GetValue(source), targetProperty.PropertyType);

                    targetProperty.SetValue(destination, convertedValue);
                }
            }
        }

        private object ConvertValue(object value, Type targetType)
        {
            if (value == null)
            {
                return null;
            }

            var valueType = value.GetType();
            if (valueType == targetType)
            {
                return value;
            }

            // Matching is on exact types, not assignability. The registered pairs are distinct, so
            // SingleOrDefault finds at most one.
            var converter = _ValueConverters.SingleOrDefault(c => c.Item1 == valueType && c.Item2 == targetType);
            if (converter != null)
            {
                return converter.Item3(value);
            }

            // With no converter, the value passes through unchanged, and SetValue in
            // CopyProperties must then accept it as it is.
            return value;
        }
    }
}
