/*
 * Lists the protobuf message types defined in this assembly: all of them, and the subsets whose
 * class names end in Command or Query. Each list is built by reflection on first read and kept in
 * a static field, so every instance shares the same arrays and later reads skip the scan.
 */
using VALRAVIA.RIS.Protocol.v1;
using System;
using System.Linq;
using System.Reflection;
using Google.Protobuf;


namespace VALRAVIA.RIS.Protocol
{
    public class ProtocolTypesResolver : IProtocolTypesResolver
    {
        private static Type[] _AllMessageTypes;
        private static Type[] _CommandMessageTypes;
        private static Type[] _QueryMessageTypes;

        public Type[] CommandMessageTypes
        {
            get
            {
                // The field is read into a local once, so the returned array is the one that was
                // checked or built.
                var commandMessageTypes = _CommandMessageTypes;
                if (commandMessageTypes == null)
                {
                    // A type is kept only when it implements IMessage and its name ends with
                    // Command. The test is case-sensitive, so FooCommand passes and FooCommands
                    // does not.
                    commandMessageTypes = Assembly.GetExecutingAssembly().GetTypes()
                        .Where(x => typeof(IMessage).IsAssignableFrom(x)
                                    && x.Name.EndsWith("Command"))
                                    .ToArray();
                    _CommandMessageTypes = commandMessageTypes;
                }
                return commandMessageTypes;
                
            }
        }

        public Type[] QueryMessageTypes
        {
            get
            {
                var queryMessageTypes = _QueryMessageTypes;
                if (queryMessageTypes == null)
                {
                    queryMessageTypes = Assembly.GetExecutingAssembly().GetTypes()
                        .Where(x => typeof(IMessage).IsAssignableFrom(x)
                                    && x.Name.EndsWith("Query"))
                                    .ToArray();
                    _QueryMessageTypes = queryMessageTypes;
                }

                return queryMessageTypes;
            }
        }

        public Type[] AllMessageTypes
        {
            get
            {
                var allMessageTypes = _AllMessageTypes;
                if (allMessageTypes == null)
                {
                    // GetInterfaces never lists a type itself, so IMessage is left out; names play
                    // no part in this list.
                    allMessageTypes = Assembly.GetExecutingAssembly().GetTypes()
                        .Where(x => x.GetInterfaces().Contains(typeof(IMessage)))
                        .ToArray();
                    _AllMessageTypes = allMessageTypes;
                }
                return allMessageTypes;
            }
        }
    }
}
