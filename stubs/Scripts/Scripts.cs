// Stand-in for the VALRELIO runtime's script engines: no script engine is available here, so every run is refused.
using System;

namespace VALRELIO.Runtime.Scripts
{
    public interface IScriptEngine
    {
        object Run(object context, string script);
    }

    public class ScriptEngineManager
    {
        public static readonly ScriptEngineManager Manager = new ScriptEngineManager();

        public IScriptEngine GetScriptEngine(string name, bool throwIfNotFound)
        {
            return new UnavailableScriptEngine(name);
        }

        private class UnavailableScriptEngine : IScriptEngine
        {
            private readonly string _name;

            public UnavailableScriptEngine(string name)
            {
                _name = name;
            }

            public object Run(object context, string script)
            {
                throw new NotSupportedException("脚本引擎[" + _name + "]在此不可用，不能执行: " + script);
            }
        }
    }
}
