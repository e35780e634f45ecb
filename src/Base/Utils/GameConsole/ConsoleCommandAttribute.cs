/*
 * Discovers public static methods marked with this attribute by reflection over the executing
 * assembly and turns them into named console commands. LoadCommands must run before any lookup. It
 * validates each method's signature, records the MethodInfo and whether there is a trailing params
 * string[] on the attribute instance, and stores that instance in a shared sorted table keyed by
 * command name. Invoke later takes the split argument strings, converts each one through
 * Helper.TypeToConvertFunc in parameter order, puts the IConsole context first and calls the
 * method. HasCommand, GetCommands and GetInfo read the same table.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Base.Utils.GameConsole {
    [AttributeUsage(AttributeTargets.Method)]
    public class ConsoleCommandAttribute : Attribute {
        /// <summary>
        /// Static registry shared by every lookup and filled only by LoadCommands. It is sorted by
        /// name, so GetCommands yields commands in key order, and a later method registered under
        /// the same name replaces the earlier entry.
        /// </summary>
        private static readonly SortedList<string, ConsoleCommandAttribute> CommandToInfo =
            new SortedList<string, ConsoleCommandAttribute>();
        
        /// <summary>
        /// Name the command is registered under; when it is null, the method name is used instead.
        /// </summary>
        public string Command;
        public string Description;

        /// <summary>
        /// True when the command takes anything beyond the IConsole context, counting a params
        /// string[] tail. It reads _methodInfo, which stays unset until LoadCommands has processed
        /// this instance.
        /// </summary>
        public bool HasParameters => _methodInfo.GetParameters().Length > 1 || _variableArguments;

        /// <summary>
        /// Set when the last parameter is params string[]; Invoke then passes every remaining
        /// argument into that array.
        /// </summary>
        private bool _variableArguments;
        private MethodInfo _methodInfo;

        public static void LoadCommands() {
            var executingAssembly = Assembly.GetExecutingAssembly();
            foreach (var type in executingAssembly.GetTypes()) {
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static)) {
                    var attribute = GetCustomAttribute(method, typeof(ConsoleCommandAttribute)) as
                        ConsoleCommandAttribute;
                    if (attribute == null)
                        continue;

                    if (!method.IsPublic) {
                        throw new InvalidOperationException("ConsoleCommandAttribute is defined on method " +
                                                            method.DeclaringType.FullName + "." + method.Name +
                                                            " that is not public.");
                    }

                    if (!method.IsStatic) {
                        throw new InvalidOperationException("ConsoleCommandAttribute is defined on method " +
                                                            method.DeclaringType.FullName + "." + method.Name +
                                                            " that is not static.");
                    }

                    var parameters = method.GetParameters();
                    // Invoke always passes the caller's console as argument zero, so the first
                    // parameter must accept an IConsole.
                    if (parameters.Length == 0 || !typeof(IConsole).IsAssignableFrom(parameters[0].ParameterType)) {
                        throw new InvalidOperationException("ConsoleCommandAttribute is defined on method " +
                                                            method.DeclaringType.FullName + "." + method.Name +
                                                            " that does not have something implementing IConsole as first argument.");
                    }

                    // Each later parameter must either be the final params string[] or have a
                    // string converter in the table. For example, (IConsole, int, params string[])
                    // is accepted, while any parameter type missing from the converter table
                    // throws at load time.
                    for (int i = 1, l = parameters.Length; i < l; i++) {
                        var parameter = parameters[i];
                        if (i == parameters.Length - 1 && parameter.ParameterType.IsArray && parameter
                            .GetCustomAttributes(typeof(ParamArrayAttribute), false).Length > 0 && parameter.ParameterType
                            .GetElementType() == typeof(string)) {
                            attribute._variableArguments = true;
                        } else if (!Helper.TypeToConvertFunc.ContainsKey(parameter.ParameterType)) {
                            throw new InvalidOperationException("ConsoleCommandAttribute is defined on method " +
                                                                method.DeclaringType.FullName + "." + method.Name +
                                                                " that has a parameter " + parameter.Name +
                                                                " that is of unsupported type.");
                        }
                    }

                    // The MethodInfo is stored on the same attribute instance that goes into the
                    // table, which is the instance Invoke later works from.
                    attribute._methodInfo = method;

                    string name = attribute.Command != null ? attribute.Command : method.Name;
                    CommandToInfo[name] = attribute;
                }
            }
        }

        public static bool HasCommand(string commandName) {
            return CommandToInfo.ContainsKey(commandName);
        }

        public static IList<ConsoleCommandAttribute> GetCommands() {
            return CommandToInfo.Values;
        }

        public static void GetInfo(string command, out ConsoleCommandAttribute info) {
            if (!CommandToInfo.TryGetValue(command, out info))
                throw new ApplicationException("Unknown command: " + command);
        }

        /// <summary>
        /// Resolves the command, converts the string arguments and calls the method statically.
        /// Unknown names, too few or too many arguments, and a FormatException from a converter all
        /// surface as ApplicationException.
        /// </summary>
        public static void Invoke(string command, string[] arguments, IConsole context) {
            ConsoleCommandAttribute info;
            if (!CommandToInfo.TryGetValue(command, out info))
                throw new ApplicationException("Unknown command: " + command);

            var argumentList = new List<object> {context};
            var methodArguments = info._methodInfo.GetParameters();

            // The required argument count leaves out the context and, when present, the params
            // tail. For example, (IConsole, int, string) needs 2 arguments, while (IConsole, int,
            // params string[]) needs 1.
            int parametersCount = info._variableArguments ? methodArguments.Length - 2 : methodArguments.Length - 1;
            if (arguments.Length < parametersCount) {
                throw new ApplicationException("Command '" + command + "' requires " + (methodArguments.Length - 1) +
                                               " argument(s), you provided " + arguments.Length + ".");
            }

            // j walks the user's arguments, while i walks the method parameters starting after the
            // context.
            int j = 0;
            for (int i = 1; i < methodArguments.Length; ++i) {
                var argumentInfo = methodArguments[i];
                // Only the trailing params string[] reaches this branch, and it takes every
                // argument from j onward. For example, arguments "5","a","b" for (IConsole, int,
                // params string[]) give 5 and ["a","b"], and with no extra arguments the array is
                // empty. The method is called at once, so the leftover-argument check below is
                // skipped.
                if (argumentInfo.ParameterType.IsArray) {
                    var varargument = new string[arguments.Length - j];
                    for (int k = 0, l = varargument.Length; k < l; ++k) {
                        varargument[k] = arguments[j];
                        j++;
                    }

                    argumentList.Add(varargument);
                    info._methodInfo.Invoke(null, argumentList.ToArray());
                    return;
                }

                var conversionFunc = Helper.TypeToConvertFunc[argumentInfo.ParameterType];
                try {
                    // Only FormatException is rewrapped; any other exception from the converter
                    // propagates unchanged.
                    object argument = conversionFunc(arguments[j]);
                    argumentList.Add(argument);
                } catch (FormatException) {
                    throw new ApplicationException("Invalid format for argument " + i + " (" + argumentInfo.Name + " : " +
                                                   argumentInfo.ParameterType.Name + " = " + arguments[j] +
                                                   ") for command " + command);
                }

                ++j;
            }

            // Without a params tail, an argument left over after the last parameter is an error
            // rather than being ignored.
            if (j < arguments.Length) {
                throw new ApplicationException("Command '" + command + "' requires " + (methodArguments.Length - 1) +
                                               " argument(s), you provided " + arguments.Length + ".");
            }

            try {
                // Reflection wraps exceptions thrown inside the command in
                // TargetInvocationException, and they leave this method in that wrapped form.
                info._methodInfo.Invoke(null, argumentList.ToArray());
            } catch (TargetInvocationException ex) {
                throw ex;
            }
        }
    }
}
