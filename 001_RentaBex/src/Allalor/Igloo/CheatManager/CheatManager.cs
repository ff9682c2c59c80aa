/*
 * Scans every assembly loaded in the current AppDomain by reflection for static methods and
 * properties carrying cheat attributes, and turns them into a list of cheats, a list of validation
 * members and a list of category validations. FetchCheatsProject runs the scan once: GetAttributes
 * fills the lists, CheckPropertiesValidity and CheckMethodsValidity drop unsupported signatures
 * and fill the key map, then LinkMethodValidation attaches each validation member to the cheat
 * with the same category and title. Update polls the keyboard every frame, and a bound key pressed
 * while both modifier keys are held runs its cheat if the cheat's validation returns true.
 * ShowCheats instantiates the screen prefab and hands its IDisplayCheat the categories and the
 * cheats whose validation currently passes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Allalor.Igloo.CheatManager;
using UnityEngine;

namespace Allalor.Igloo.CheatManager
{
    public class CheatManager : MonoSingleton<CheatManager>
    {
        /// <summary>
        /// Assigned in Init; the static scanning helpers log through this field, so it must be set
        /// before FetchCheatsProject runs.
        /// </summary>
        protected static ILogger m_Debug = null;

        /// <summary>
        /// Cheats found by the scan, pruned in place by the validity checks; the key map and the
        /// display wrap entries of this list.
        /// </summary>
        private readonly List<MethodCheat>     m_CheatsMethodAttributes   = new List<MethodCheat>();
        /// <summary>
        /// Validation members are held here only until LinkMethodValidation attaches them, after
        /// which the list is emptied.
        /// </summary>
        private readonly List<MethodCheat>     m_CheatsMethodValidation   = new List<MethodCheat>();
        /// <summary>
        /// Category validation methods (bool return, no parameters), passed as they are to the
        /// display.
        /// </summary>
        private readonly List<CategoryCheat>   m_CheatCategoryValidation  = new List<CategoryCheat>();
        /// <summary>
        /// Filled in CheckMethodsValidity with references to the same MethodCheat objects held in
        /// m_CheatsMethodAttributes, so validations linked later are seen here too; each key maps
        /// to at most one cheat.
        /// </summary>
        private readonly Dictionary<KeyCode, MethodCheat>   m_KeyMethods = new Dictionary<KeyCode, MethodCheat>();

        /// <summary>
        /// Prefab instantiated by ShowCheatsScreen; its root must carry a component implementing
        /// IDisplayCheat.
        /// </summary>
        public GameObject  m_Screen;

        /// <summary>
        /// Modifier keys that must both be held for a shortcut; setting either to None disables all
        /// shortcuts.
        /// </summary>
        public KeyCode m_FirstKey  = KeyCode.LeftShift;
        public KeyCode m_SecondKey = KeyCode.A;
        /// <summary>
        /// When true, Start runs the scan immediately so shortcuts work before the cheat screen has
        /// ever been opened.
        /// </summary>
        public bool    m_ShortCutOnStart;

        /// <summary>
        /// Exact types allowed for a property's type and for method parameters; anything else, such
        /// as double or an enum, fails ParameterIsTypeOf.
        /// </summary>
        protected static readonly List<Type> m_TypesSupported
                = new List<Type>(new[] { typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(string), typeof(bool) });

        /// <summary>
        /// Builds a new list from the assemblies loaded at the moment of access, so assemblies
        /// loaded after the first scan are never searched.
        /// </summary>
        protected List<Assembly> Assemblies
        {
            get
            {
                var assemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
                return assemblies;
            }
        }

        protected static ILogger MyDebug
        {
            get { return m_Debug; }
            set { m_Debug = value; }
        }

        /// <summary>
        /// Guards FetchCheatsProject so the reflection scan runs at most once.
        /// </summary>
        protected bool CheatsSearched
        {
            get { return m_CheatsSearched; }
            set { m_CheatsSearched = value; }
        }

        private bool                   m_CheatsSearched;
        /// <summary>
        /// Bound key that last fired a cheat, or None.
        /// </summary>
        private KeyCode                m_KeyPressed;
        protected IDisplayCheat        m_Display;
        protected GameObject           m_ScreenInstantiate;

        protected List<MethodCheat> MethodsDisplay
        {
            // Recomputed on every access, so each validation method is invoked at that moment.
            get { return FilterMethodDisplay(m_CheatsMethodAttributes); }
        }

        public bool InitShortCut
        {
            set
            {
                m_ShortCutOnStart = value;
                if (m_ShortCutOnStart)
                {
                    // Passing the negated flag means the scan is skipped when it already ran.
                    FetchCheatsProject(!m_CheatsSearched);
                }
            }
        }

        protected override void Init()
        {
            MyDebug = new LoggerUnity();
        }

        protected virtual void Start()
        {
            // Goes through the InitShortCut setter so the inspector value triggers the scan.
            InitShortCut = m_ShortCutOnStart;
        }

        protected virtual void Update()
        {
            CheckKeyInput();
        }

        private void CheckKeyInput()
        {
            // Nothing to poll when no key is bound or when either modifier is None.
            if (m_KeyMethods.Count <= 0 || m_FirstKey == KeyCode.None || m_SecondKey == KeyCode.None)
            {
                return;
            }

            foreach (KeyCode key in m_KeyMethods.Keys)
            {
                // Clears the remembered key when a different bound key is held or when the
                // remembered key has been released.
                if (m_KeyPressed != key && Input.GetKey(key) || m_KeyPressed == key && !Input.GetKey(key))
                {
                    m_KeyPressed = KeyCode.None;
                }

                // Fires only on the frame the key goes down while both modifiers are held; with
                // the default settings, holding LeftShift and A and then pressing C opens the
                // cheat screen.
                if (m_KeyPressed == KeyCode.None && Input.GetKey(m_FirstKey) && Input.GetKey(m_SecondKey) && Input.GetKeyDown(key))
                {
                    m_KeyPressed = key;
                    // The validation is static with no arguments and its result is cast to bool; a
                    // cheat without one always runs.
                    if (m_KeyMethods[key].m_Validation == null || (bool)m_KeyMethods[key].m_Validation.Invoke(null, null))
                    {
                        // Only property cheats with a bool getter are ever bound, because
                        // CheckMethodsValidity skips the others before key binding.
                        if (m_KeyMethods[key].IsPropertyCheat)
                        {
                            if (m_KeyMethods[key].m_Get.ReturnType == typeof(bool))
                            {
                                // Reads the current value and writes its negation, so false
                                // becomes true and true becomes false on each press.
                                bool inverseBool = !(bool)m_KeyMethods[key].m_Get.Invoke(null, null);
                                m_KeyMethods[key].m_Set.Invoke(null, new object[] { inverseBool });
                            }
                        }
                        else
                        {
                            // A bound method that takes one parameter gets its stored value.
                            m_KeyMethods[key].m_Set.Invoke(null, m_KeyMethods[key].m_Set.GetParameters().Length == 0 ? null : m_KeyMethods[key].m_ParameterValue);
                        }
                    }
                }
            }
        }

        #region ShowCheat

        /// <summary>
        /// Bound to the modifiers plus C; being static and non-public it is still found, because
        /// the scan uses NonPublic binding flags.
        /// </summary>
        [CheatKeyCode("Igloo", "Cheats", KeyCode.C)]
        private static void OpenCheatScreen()
        {
            // The scan only collects static members, so the cheat reaches the manager through the
            // singleton instance.
            CheatManager.Instance.ShowCheats();

        }

        public virtual void ShowCheats()
        {
            // Scans only if no scan has run yet.
            FetchCheatsProject(!CheatsSearched);

            ShowCheatsScreen();
        }

        protected virtual void ShowCheatsScreen()
        {
            // Keeps at most one screen instance; nothing happens when no prefab is assigned.
            if (m_Screen != null && m_ScreenInstantiate == null)
            {
                m_ScreenInstantiate = Instantiate(m_Screen);
                // Looks the component up by interface type; the result is null if the prefab has
                // no implementing script.
                m_Display           = (IDisplayCheat)m_ScreenInstantiate.GetComponent(typeof(IDisplayCheat));

                if (m_Display != null)
                {
                    // Categories and content are handed over before ShowContent is called.
                    m_Display.SetCategories(m_CheatCategoryValidation);
                    // Only cheats whose validation passes right now are shown; the list is not
                    // refreshed while the screen stays open.
                    m_Display.SetContent(MethodsDisplay);
                    m_Display.ShowContent();
                }
                else
                {
                    MyDebug.Error("Add a script that implements IDisplayCheat on your screen");
                }
            }
        }

        public virtual void HideCheats()
        {
            // Only acts while a display is known; it is null if the prefab lacked an
            // IDisplayCheat.
            if (m_Display != null)
            {
                m_Display.HideContent();
                m_Display           = null;
                // Unity's overloaded null check makes the destroyed reference compare equal to
                // null once destruction completes, which lets ShowCheatsScreen create a new
                // instance later.
                Destroy(m_ScreenInstantiate);
            }
        }

        public virtual void ToggleCheat()
        {
            // The display reference, not the screen object, decides whether the screen counts as
            // open.
            if (m_Display != null)
            {
                HideCheats();
            }
            else
            {
                ShowCheats();
            }
        }
        #endregion

        /// <summary>
        /// Retrieve cheat attribute accessible in the project, create a list of validated attribute
        /// to display in screen (like uGUI or editor)
        /// </summary>
        /// <param name="aSearchAttribute"></param>
        protected void FetchCheatsProject(bool aSearchAttribute)
        {
            // Only warns; the scan still proceeds and fills the key map, but CheckKeyInput will
            // never fire a shortcut.
            if (m_FirstKey == KeyCode.None || m_SecondKey == KeyCode.None)
            {
                m_Debug.Warn("[CheatManager] Short cut is disable because first and second key define on cheatManager prefab should set with a value different of NONE");
            }

            if (aSearchAttribute)
            {
                GetAttributes(Assemblies, m_CheatsMethodAttributes, m_CheatsMethodValidation, m_CheatCategoryValidation);

                // The validity checks run before linking, so a validation whose cheat was removed
                // finds no match and is discarded.
                CheckPropertiesValidity(m_CheatsMethodAttributes);
                CheckMethodsValidity(m_CheatsMethodAttributes, m_KeyMethods);

                LinkMethodValidation(m_CheatsMethodAttributes, m_CheatsMethodValidation);

                CheatsSearched = true;
            }
        }

        /// <summary>
        /// Each validation member is matched to a cheat by equal category and title.
        /// </summary>
        private void LinkMethodValidation(List<MethodCheat> aCheatsMethod, List<MethodCheat> aCheatsMethodValidation)
        {
            foreach (MethodCheat curValidation in aCheatsMethodValidation)
            {
                // FindIndex returns the first match, so when two cheats share a category and title
                // only the earlier one gets the validation.
                int index = aCheatsMethod.FindIndex(x => curValidation.m_Cheat.Category == x.m_Cheat.Category && curValidation.m_Cheat.Title == x.m_Cheat.Title);

                if (index >= 0)
                {
                    // A property validation contributes its bool getter; a method validation
                    // contributes the method itself, which is stored in m_Set.
                    aCheatsMethod[index].AddValidation(curValidation.IsPropertyCheat ? curValidation.m_Get : curValidation.m_Set);
                }
            }
            // Unmatched validations are dropped here as well.
            aCheatsMethodValidation.Clear();
        }

        private static void GetAttributes(List<Assembly> aAssemblies, List<MethodCheat>  aCheatsMethod, List<MethodCheat>  aCheatsMethodValidation, List<CategoryCheat> aCheatCategories)
        {
            // Reset list
            aCheatsMethod.Clear();

            // Search through assembly
            foreach(Assembly assembly in aAssemblies)
            {
                //Search Attributes
                IterateTypes(assembly, (aTypeAssembly, aType, aLoaderException) =>
                {
                    // A null type marks a type that failed to load; its loader exception is logged
                    // instead.
                    if (aType != null)
                    {
                        try
                        {
                            GetProperties(aType, aCheatsMethod, aCheatsMethodValidation);

                            GetMethodes(aType, aCheatsMethod, aCheatsMethodValidation, aCheatCategories);
                        }
                        catch (TypeLoadException ex)
                        {
                            MyDebug.Warn("Assembly : " + aTypeAssembly.FullName + " can't read the attributes of " + aType.FullName + ". Error: " + ex.Message);
                        }
                    }
                    else if (aLoaderException != null)
                    {
                        MyDebug.Warn("Assembly : " + aTypeAssembly.FullName + " can't include a type in search of cheat attributes. Error: " + aLoaderException.Message);
                    }
                });
            }
        }

        /// <summary>
        /// Passes every loaded type, or its load failure, together with the assembly to the
        /// callback.
        /// </summary>
        public static void IterateTypes(Assembly aAssembly, Action<Assembly, Type, Exception> aProcessType)
        {
            if (aAssembly == null)
            {
                throw new ArgumentNullException("aAssembly");
            }

            if (aProcessType == null)
            {
                throw new ArgumentNullException("aProcessType");
            }

            foreach (var item in AvailableTypes(aAssembly))
            {
                aProcessType.Invoke(aAssembly, item.type, item.loaderException);
            }
        }

        /// <summary>
        /// Pairs a type with its load error; exactly one of the two is usually non-null.
        /// </summary>
        public struct TypeItem
        {
            public TypeItem(Assembly aTypeAssembly, Type aType, Exception aLoaderException)
            {
                typeAssembly = aTypeAssembly;
                type = aType;
                loaderException = aLoaderException;
            }

            public Assembly  typeAssembly;
            public Type      type;
            public Exception loaderException;
        }

        /// <summary>
        /// Iterator method: because of yield, the null check below only throws when enumeration
        /// starts, not when the method is called.
        /// </summary>
        public static IEnumerable<TypeItem> AvailableTypes(Assembly aAssembly)
        {
            if (aAssembly == null)
            {
                throw new ArgumentNullException("aAssembly");
            }

            Type[]      vAssemblyTypes;
            Exception[] vLoaderExceptions;

            SafeGetTypes(aAssembly, out vAssemblyTypes, out vLoaderExceptions);

            // When both arrays exist and have the same length, types and errors are paired by
            // index, and entries where both are null are skipped.
            if (vAssemblyTypes != null    &&
                vLoaderExceptions != null &&
                vAssemblyTypes.Length == vLoaderExceptions.Length)
            {
                for (int i = 0; i < vAssemblyTypes.Length; ++i)
                {
                    if (vAssemblyTypes[i] != null || vLoaderExceptions[i] != null)
                    {
                        yield return new TypeItem(aAssembly, vAssemblyTypes[i], vLoaderExceptions[i]);
                    }
                }
            }
            else
            {
                // Otherwise types and errors are reported separately; after a successful GetTypes
                // the exception array is null, so every type is yielded with a null error.
                if (vAssemblyTypes != null)
                {
                    for (int i = 0; i < vAssemblyTypes.Length; ++i)
                    {
                        if (vAssemblyTypes[i] != null)
                        {
                            yield return new TypeItem(aAssembly, vAssemblyTypes[i], null);
                        }
                    }
                }

                if (vLoaderExceptions != null)
                {
                    for (int i = 0; i < vLoaderExceptions.Length; ++i)
                    {
                        if (vLoaderExceptions[i] != null)
                        {
                            yield return new TypeItem(aAssembly, null, vLoaderExceptions[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only ReflectionTypeLoadException is caught; its Types array holds null for each type
        /// that failed, alongside the LoaderExceptions.
        /// </summary>
        private static void SafeGetTypes(Assembly      aAssembly,
                                         out Type[]    aAssemblyTypes,
                                         out Exception[] aLoaderExceptions)
        {
            if (aAssembly == null)
            {
                throw new ArgumentNullException("aAssembly");
            }

            // Set out params to default.
            aAssemblyTypes = null;
            aLoaderExceptions = null;

            try
            {
                aAssemblyTypes = aAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                aAssemblyTypes = ex.Types;
                aLoaderExceptions = ex.LoaderExceptions;
            }
        }

        /// <summary>
        /// Allow you to get all properties (public or not) include in 
        /// static class or /!\ private static class
        /// </summary>
        /// <param name="aType">Class to get property (private or not)</param>
        /// <returns></returns>
        public static PropertyInfo[] GetStaticPropertiesExt(Type aType)
        {
            // Without FlattenHierarchy, static members declared on base types are not returned, so
            // each type contributes only its own members.
            BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            return aType.GetProperties(flags);
        }

        public static IEnumerable<T> GetCustomAttributesExt<T>(MemberInfo aProperty, bool aInherit) where T : Attribute
        {
            // Casts the object[] from the non-generic overload to T[], so attributes derived from
            // T, such as CheatSliderAttribute, are included.
            return (T[])GetCustomAttributesExt(aProperty, typeof(T), aInherit);
        }

        public static object[] GetCustomAttributesExt(MemberInfo aProperty, Type aAttributeType, bool aInherit)
        {
            return aProperty.GetCustomAttributes(aAttributeType, aInherit);
        }

        private static void GetProperties(Type aType, List<MethodCheat> aCheatsMethod, List<MethodCheat> aCheatsMethodValidation)
        {
            PropertyInfo[] properties = GetStaticPropertiesExt(aType);
            foreach (PropertyInfo property in properties)
            {
                // A property may carry several cheat attributes, and each one becomes its own
                // MethodCheat.
                CheatAttribute[] vAttributes = GetCustomAttributesExt<CheatAttribute>(property, aInherit:true) as CheatAttribute[];
                foreach (CheatAttribute att in vAttributes)
                {
                    if (!att.Validation)
                    {
                        // GetGetMethod and GetSetMethod without arguments return only public
                        // accessors, so a property with a private setter is rejected.
                        if (property.GetGetMethod() == null || property.GetSetMethod() == null)
                        {
                            m_Debug.Warn(string.Format("Property [ {0} ] invalid for cheat, you must define get and set method.", property.Name));
                            continue;
                        }

                        aCheatsMethod.Add(new MethodCheat(att, property));
                    }
                    else
                    {
                        // A validation property must be a bool with a public getter.
                        if (property.PropertyType != typeof(bool) || property.GetGetMethod() == null)
                        {
                            m_Debug.Warn(string.Format("Property [ {0} ] can't have argument isValidation -> true, only methode can be use for validate an attribute.", property.Name));
                            continue;
                        }

                        aCheatsMethodValidation.Add(new MethodCheat(att, property));
                    }
                }
            }
        }

        private static void GetMethodes(Type aType, List<MethodCheat> aCheatsMethod, List<MethodCheat> aCheatsMethodValidation,
                                        List<CategoryCheat> aCheatCategoryValidation)
        {
            MethodInfo[] methodes = GetStaticMethodsExt(aType);
            foreach (MethodInfo method in methodes)
            {
                CheatAttribute[] vAttributes = GetCustomAttributesExt<CheatAttribute>(method, aInherit:true) as CheatAttribute[];
                CheatCategory[]  vCategories = GetCustomAttributesExt<CheatCategory>(method,  aInherit:true) as CheatCategory[];
                // Non-validation methods are not checked here; their parameters are checked later
                // in CheckMethodsValidity.
                foreach (CheatAttribute att in vAttributes)
                {
                    if (!att.Validation)
                    {
                        aCheatsMethod.Add(new MethodCheat(att, method));
                    }
                    else
                    {
                        // A validation method must return bool and take no parameters, because it
                        // is invoked with no arguments.
                        if (method.ReturnType == typeof(bool) && method.GetParameters().Length == 0)
                        {
                            aCheatsMethodValidation.Add(new MethodCheat(att, method));
                        }
                        else
                        {
                            m_Debug.Warn(string.Format("Method validation [ {0} ] must return a boolen and not contain param.", method.Name));
                        }
                    }
                }
                // Category attributes are handled independently of any cheat attribute on the same
                // method.
                foreach (CheatCategory cat in vCategories)
                {
                    if (method.ReturnType == typeof(bool) && method.GetParameters().Length == 0)
                    {
                        aCheatCategoryValidation.Add(new CategoryCheat(cat, method));
                    }
                    else
                    {
                        m_Debug.Warn(string.Format("Category validation [ {0} ] must return a boolen and not have arguments.", method.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Allow you to get all methods ( public or not) include in 
        /// static class or /!\ private static class
        /// </summary>
        /// <param name="aType">Class to get method (private or not)</param>
        /// <returns></returns>
        public static MethodInfo[] GetStaticMethodsExt(Type aType)
        {
            BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            return aType.GetMethods(flags);
        }

        private void CheckPropertiesValidity(List<MethodCheat> aProperties)
        {
            var safeList = aProperties;
            // Walks backwards so RemoveAt does not shift the entries still to be visited; safeList
            // is the same list as aProperties.
            for (int i = aProperties.Count - 1; i >= 0; i--)
            {
                MethodCheat methodCheat = aProperties[i];

                if (methodCheat.IsPropertyCheat)
                {
                    if (!PropertyCheatValidity(methodCheat))
                    {
                        safeList.RemoveAt(i);
                    }
                }
            }
        }

        protected virtual bool PropertyCheatValidity(MethodCheat aPropertyCheat)
        {
            MethodInfo getMethod = aPropertyCheat.m_Get;
            // The getter's return type must be one of m_TypesSupported.
            if (!ParameterIsTypeOf(getMethod.ReturnType))
            {
                MyDebug.Warn(getMethod.Name + " has type invalid " + getMethod.ReturnType + ", int, float or string can be supported");
                return false;
            }

            return true;
        }

        private List<MethodCheat> FilterMethodDisplay(List<MethodCheat> aMethodCheat)
        {
            // Each passing cheat is wrapped in a new MethodCheat, but the parameter array is
            // shared by reference, so values edited through the display also change what the
            // shortcuts pass.
            var methods = new List<MethodCheat>(aMethodCheat.Count);
            foreach (MethodCheat methodCheat in aMethodCheat)
            {
                if (methodCheat.m_Validation == null || (bool)methodCheat.m_Validation.Invoke(null, null))
                {
                    methods.Add(new MethodCheat(methodCheat.m_Cheat, methodCheat.m_Set, methodCheat.m_Get, methodCheat.m_ParameterValue, methodCheat.m_Validation));
                }
            }
            return methods;
        }

        private void CheckMethodsValidity(List<MethodCheat> aMethods, Dictionary<KeyCode, MethodCheat> aKeysMethod)
        {
            var safeList = aMethods;
            // Iterates from the end, as in CheckPropertiesValidity, so removals are safe.
            for (int i = aMethods.Count - 1; i >= 0 ; i--)
            {
                MethodCheat methodCheat = aMethods[i];

                // Non-bool property cheats stay in the list for the display but skip the parameter
                // check and key binding.
                if (methodCheat.IsPropertyCheat && methodCheat.m_Get.ReturnType != typeof(bool))
                {
                    continue;
                }

                // A cheat with an unsupported parameter type is removed entirely; a bool
                // property's setter passes, since its single parameter is bool.
                if (!ParamMethodCheatValidity(methodCheat))
                {
                    safeList.RemoveAt(i);
                    continue;
                }

                // Only a CheatKeyCodeAttribute carries a key.
                var cheatProperty = safeList[i].m_Cheat as CheatKeyCodeAttribute;
                if (cheatProperty != null)
                {
                    KeyCode keyCode = cheatProperty.Key;

                    if (keyCode != KeyCode.None)
                    {
                        // Methods with two or more parameters keep their cheat but get no
                        // shortcut.
                        if (methodCheat.m_Set.GetParameters().Length <= 1)
                        {
                            // Because iteration runs backwards, the later cheat in the list keeps
                            // a contested key and the earlier one is removed from the cheat list,
                            // not just from the key map.
                            if (aKeysMethod.ContainsKey(keyCode))
                            {
                                MyDebug.Warn(keyCode.ToString() + " already use for another cheat. " + methodCheat.m_Set.Name + " is removed from cheat, assigned another KEYCode ");
                                safeList.RemoveAt(i);
                            }
                            else
                            {
                                aKeysMethod.Add(keyCode, safeList[i]);
                            }
                        }
                    }
                }
            }
        }

        protected virtual bool ParamMethodCheatValidity(MethodCheat aMethodCheat)
        {
            MethodInfo method = aMethodCheat.m_Set;
            ParameterInfo[] paramList = method.GetParameters();
            if (!ValidationParameter(paramList))
            {
                var str = new System.Text.StringBuilder();
                str.Append(method.Name);
                str.Append(" has invalid parameter.");
                // The warning text lists every type in m_TypesSupported.
                for (int i = 0; i < m_TypesSupported.Count; i++)
                {

                    str.Append(m_TypesSupported[i]);
                    str.Append(", ");
                }
                str.Append("can't be supported. Maximum of four parameters.");
                MyDebug.Warn(str.ToString());
                return false;
            }

            return true;
        }

        protected virtual bool ValidationParameter(ParameterInfo[] aParameters)
        {
            bool flag = true;
            // An empty parameter list passes; a single unsupported type fails the whole method.
            foreach (ParameterInfo info in aParameters)
            {
                if (!ParameterIsTypeOf(info.ParameterType))
                {
                    return false;
                }
            }

            return flag;
        }

        protected virtual bool ParameterIsTypeOf(Type aType)
        {
            bool flag = false;
            // Compares types exactly, so int? or a derived type does not match.
            foreach (Type type in m_TypesSupported)
            {
                if (type == aType)
                {
                    return true;
                }
            }

            return flag;
        }

        /// <summary>
        /// One cheat entry: its attribute, the member invoked to apply it, an optional getter, an
        /// optional validation and the argument values.
        /// </summary>
        public class MethodCheat
        {
            public CheatAttribute m_Cheat;       // Attribut link with method
            public MethodInfo     m_Set;         // Method set value (property or method)
            public MethodInfo     m_Get;         // Method get value (only for property)
            public MethodInfo     m_Validation;  // Method use to validate method (return true or false)
            public object[]       m_ParameterValue;

            /// <summary>
            /// Starts with one null argument per parameter, then replaces the array with the
            /// attribute's DefaultParams when those are set.
            /// </summary>
            public MethodCheat(CheatAttribute aCheat, MethodInfo aMethod, MethodInfo aMethodValidation = null)
            {
                m_Cheat = aCheat;

                // Reset parameter value
                int nbArgs = aMethod.GetParameters().Length;
                m_ParameterValue = new object[nbArgs];
                for (int i = 0; i < nbArgs; ++i)
                    m_ParameterValue[i] = null;

                m_Set = aMethod;
                m_Get = null;
                m_Validation = aMethodValidation;

                if (aCheat.DefaultParams != null)
                {
                    m_ParameterValue = aCheat.DefaultParams;
                }
            }

            /// <summary>
            /// Holds a single argument slot for the setter; m_Set and m_Get are the property's
            /// public accessors.
            /// </summary>
            public MethodCheat(CheatAttribute aCheat, PropertyInfo aProperty, MethodInfo aMethodValidation = null)
            {
                m_Cheat = aCheat;
                m_ParameterValue = new object[1];

                m_Set = aProperty.GetSetMethod();
                m_Get = aProperty.GetGetMethod();
                m_Validation = aMethodValidation;

                if (aCheat.DefaultParams != null)
                {
                    m_ParameterValue = aCheat.DefaultParams;
                }
            }

            /// <summary>
            /// Copy constructor used by FilterMethodDisplay; it keeps the given parameter array as
            /// it is.
            /// </summary>
            public MethodCheat(CheatAttribute aCheat, MethodInfo aSet, MethodInfo aGet, object[] aParameterValues, MethodInfo aMethodValidation = null)
            {
                m_Cheat = aCheat;
                m_ParameterValue = aParameterValues;

                m_Set = aSet;
                m_Get = aGet;
                m_Validation = aMethodValidation;
            }

            public bool IsPropertyCheat
            {
                // Method cheats never set m_Get, so a getter's presence marks a property cheat.
                get { return m_Get != null; }
            }

            public bool HasValidation
            {
                get { return m_Validation != null; }
            }

            /// <summary>
            /// Overwrites any earlier validation, so when two validations match the same cheat, the
            /// last one linked wins.
            /// </summary>
            public void AddValidation(MethodInfo aMethodValidation)
            {
                m_Validation = aMethodValidation;
            }
        }

        /// <summary>
        /// A category attribute with the bool, parameterless method that GetMethodes found it on.
        /// </summary>
        public class CategoryCheat
        {
            public CheatCategory m_Category;      // Attribut link with method
            public MethodInfo    m_Validation;    // Method use to validate method (return true or false)

            public CategoryCheat(CheatCategory aCategory, MethodInfo aMethodValidation)
            {
                m_Category = aCategory;
                m_Validation = aMethodValidation;
            }

            public bool HasValidation
            {
                get { return m_Validation != null; }
            }

            public void AddValidation(MethodInfo aMethodValidation)
            {
                m_Validation = aMethodValidation;
            }
        }
    }
}
