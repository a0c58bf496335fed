/*
 * Stand-in for the old Jint script engine API (JintEngine with EnableSecurity, AddPermission,
 * SetFunction, SetParameter, Run and the static Compile), which no package registry serves any
 * more. It hands the work on to the served Jint 2.10.4 (Jint.Engine). A script runs in the
 * engine's global scope, and a `return` at its top level ends it and gives its value.
 */
using System;
using System.Security;
using System.Security.Permissions;
using Jint.Parser;

namespace Jint
{
    public class JintEngine
    {
        private Engine engine;
        private bool securityEnabled;
        private readonly PermissionSet permissions = new PermissionSet(PermissionState.None);

        /// <summary>
        /// With security enabled, scripts reach the CLR only through the functions and parameters
        /// handed in, unless the added permissions are unrestricted.
        /// </summary>
        public void EnableSecurity()
        {
            securityEnabled = true;
        }

        public void AddPermission(IPermission permission)
        {
            permissions.AddPermission(permission);
        }

        public void SetFunction(string name, Delegate function)
        {
            Engine.SetValue(name, function);
        }

        public void SetParameter(string name, object value)
        {
            Engine.SetValue(name, value);
        }

        /// <summary>
        /// Runs the program and returns its completion value as a CLR value (double, string, bool,
        /// the wrapped object), or null for undefined and null. Script errors throw.
        /// </summary>
        public object Run(Expressions.Program program)
        {
            return Engine.Execute(program.Syntax).GetCompletionValue().ToObject();
        }

        /// <summary>
        /// Parses the source once; the result runs on any engine, any number of times. Syntax errors
        /// throw. Positions are always kept, so debugInformation changes nothing.
        /// </summary>
        public static Expressions.Program Compile(string source, bool debugInformation)
        {
            // Tolerant parsing lets a `return` stand at the top level of a script.
            var syntax = new JavaScriptParser().Parse(source, new ParserOptions { Tolerant = true });
            return new Expressions.Program(syntax);
        }

        private Engine Engine
        {
            get
            {
                if (engine == null)
                {
                    bool allowClr = !securityEnabled || permissions.IsUnrestricted();
                    engine = new Engine(options =>
                    {
                        if (allowClr)
                        {
                            options.AllowClr();
                        }
                    });
                }
                return engine;
            }
        }
    }
}

namespace Jint.Expressions
{
    /// <summary>
    /// A compiled script: the syntax tree that JintEngine.Compile parsed.
    /// </summary>
    public class Program
    {
        internal Program(Jint.Parser.Ast.Program syntax)
        {
            Syntax = syntax;
        }

        internal Jint.Parser.Ast.Program Syntax { get; private set; }
    }
}
