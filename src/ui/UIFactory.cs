/*
 * Keeps a registry of UI components keyed by the type they provide. At construction it scans each
 * type in the loaded assemblies for UIFactoryAttribute, creates one instance of each match through
 * its parameterless constructor and files it under the attribute's result and argument types.
 * Lookups for an object walk its type and then each base type, returning the component registered
 * for the closest match first. Components can also be added later, either to a plain list per type
 * or mapped to an argument type.
 */
using System;
using System.Collections.Generic;

using System.Reflection;
using System.Threading;

namespace ZViewer.ui
{
    /// <summary>
    /// res names the type the component is looked up by, and arg names the content type it serves.
    /// </summary>
    public class UIFactoryAttribute : Attribute
    {
        private Type _res;
        private Type _arg;

        public Type res { get { return _res; } set { _res = value; } }
        public Type arg { get { return _arg; } set { _arg = value; } }
    }

    public class UIFactory
    {
        /// <summary>
        /// Held per result type: components is a plain registration list, and map holds one
        /// component per argument type.
        /// </summary>
        private class Case
        {
            public List<object> components = new List<object>();
            public Dictionary<Type, object> map = new Dictionary<Type, object>();
        }

        private Dictionary<Type, Case> _cases = new Dictionary<Type, Case>();

        public UIFactory()
        {
            registerAssemblyComponents();
        }

        public void registerComponent<T>(T component)
        {
            getCase(typeof(T)).components.Add(component);
        }

        public IEnumerable<T> findComponents<T>()
        {
            foreach( var component in findComponents(typeof(T)) )
            {
                yield return(T)component;
            }
        }

        public IEnumerable<object> findComponents(Type componentType)
        {
            var componentCase = getCase(componentType);
            return componentCase.components;
        }

        public void registerComponentForType<Arg, Res>(Res component)
        {
            // A later registration for the same pair replaces the earlier one.
            getCase(typeof(Res)).map[typeof(Arg)] = component;
        }

        /// <summary>
        /// Returns the component for the nearest type in arg's class hierarchy, or null if there is
        /// none; arg must not be null, since its type is read.
        /// </summary>
        public Res findComponentForObject<Res>(object arg) where Res : class
        {
            foreach (var component in findComponentsForObject<Res>(arg))
                return component;
            return null;
        }

        public IEnumerable<Res> findComponentsForType<Arg, Res>()
        {
            return findComponentsForType<Res>(typeof(Arg));
        }

        public IEnumerable<Res> findComponentsForObject<Res>(object arg)
        {
            return findComponentsForType<Res>(arg.GetType());
        }

        public IEnumerable<Res> findComponentsForType<Res>(Type argType)
        {
            foreach( var component in findComponentsForTypes(argType, typeof(Res)))
            {
                yield return (Res)component;
            }
        }

        /// <summary>
        /// Only the class chain is followed, so registrations under interfaces an object implements
        /// are not found. For a subclass of ZCompositeActor, the subclass's own entry is yielded
        /// first, then ZCompositeActor's, then object's.
        /// </summary>
        public IEnumerable<object> findComponentsForTypes(Type argType, Type resType)
        {
            var resCase = getCase(resType);
            for (var type = argType; type != null; type = type.BaseType)
            {
                object component;
                if (resCase.map.TryGetValue(type, out component))
                {
                    yield return component;
                }
            }
        }

        /// <summary>
        /// Creates and stores an empty case on first request, so lookups for unknown types return
        /// empty results instead of failing.
        /// </summary>
        private Case getCase(Type type)
        {
            Case res;
            if (_cases.TryGetValue(type, out res))
                return res;

            res = new Case();
            _cases[type] = res;
            return res;
        }

        /// <summary>
        /// Only assemblies already loaded when the factory is built are scanned.
        /// </summary>
        private void registerAssemblyComponents() 
        {
            var domain = System.Threading.Thread.GetDomain();
            foreach (var assembly in domain.GetAssemblies())
            {
                foreach (var type in assembly.GetTypes())
                {
                    handleComponentType(type);
                }
            }
        }

        private void handleComponentType(Type type)
        {
            var attributes = type.GetCustomAttributes(typeof(UIFactoryAttribute), false);
            if (attributes.Length == 0)
                return;

            var attr = attributes[0] as UIFactoryAttribute;
            // A component type needs a public parameterless constructor. Only the first
            // UIFactoryAttribute is used, and a later type with the same res and arg replaces the
            // earlier instance.
            var defaultConstructor = type.GetConstructor(Type.EmptyTypes);
            var instance = defaultConstructor.Invoke(null);
            var uiComponent = instance as UIComponent;
            if (uiComponent != null)
            {
                // Instances that derive from UIComponent get a reference back to this factory.
                uiComponent._factory = this;
            }
            getCase(attr.res).map[attr.arg] = instance;
        }
    }

}
