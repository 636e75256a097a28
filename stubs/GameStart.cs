// Stands in for the game: its start. Loads the game's Defs (GameDefs beside the program) and one
// mod's Defs XML, binds every [DefOf] class and runs every [StaticConstructorOnStartup] class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;
using Verse.Sound;

namespace Verse
{
    public static class GameStart
    {
        public static readonly List<Def> defs = new();
        internal static bool bindingDefOfs;
        private static Assembly[] assemblies;

        /// <summary>Starts the game once, with the mod whose Defs folder and assembly are given.</summary>
        public static void Run(string modDefsFolder, Assembly modAssembly)
        {
            if (assemblies != null) return;
            assemblies = new[] { typeof(Thing).Assembly, modAssembly };
            // Each element becomes one def as written: this stub ignores the Abstract, Name and
            // ParentName attributes, while RimWorld merges a parent's fields into each child and
            // makes no def from an abstract one.
            var elements = new[] { Path.Combine(AppContext.BaseDirectory, "GameDefs"), modDefsFolder }
                .SelectMany(dir => Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories).Order())
                .SelectMany(file => XDocument.Load(file).Root.Elements()).ToList();
            // Every def exists before any is filled, so references between defs resolve by name.
            var made = elements.Select(el => (Def)Activator.CreateInstance(FindType(el.Attribute("Class")?.Value ?? el.Name.LocalName))).ToList();
            for (var i = 0; i < made.Count; i++) made[i].defName = elements[i].Element("defName").Value;
            defs.AddRange(made);
            for (var i = 0; i < made.Count; i++) Fill(made[i], elements[i]);

            bindingDefOfs = true;
            foreach (var type in AllTypes().Where(t => t.IsDefined(typeof(DefOf))))
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    field.SetValue(null, Lookup(field.FieldType, field.Name));
            bindingDefOfs = false;

            foreach (var type in AllTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        /// <summary>A fresh game: no maps, tick 0, and the last game's outputs cleared.</summary>
        public static void NewGame()
        {
            Find.Maps.Clear();
            Find.TickManager = new TickManager();
            Log.Warnings.Clear();
            Log.Errors.Clear();
            Messages.Sent.Clear();
            SoundStarter.Played.Clear();
            MoteMaker.Made.Clear();
            GenDraw.Bars.Clear();
            GenDraw.Drawn.Clear();
        }

        private static IEnumerable<Type> AllTypes() => assemblies.SelectMany(a => a.GetTypes());

        private static Type FindType(string name) => AllTypes().FirstOrDefault(t => t.FullName == name || t.Name == name)
            ?? throw new InvalidOperationException("Could not find type named " + name);

        private static Def Lookup(Type type, string defName)
        {
            var def = defs.FirstOrDefault(d => type.IsInstanceOfType(d) && d.defName == defName);
            if (def == null) Log.Error($"Could not resolve reference to {type.Name} named {defName}");
            return def;
        }

        /// <summary>Sets each field named by a child element.</summary>
        private static void Fill(object obj, XElement el)
        {
            foreach (var child in el.Elements())
            {
                var field = obj.GetType().GetField(child.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (field == null) Log.Error($"{obj.GetType().Name} has no field {child.Name.LocalName}");
                else field.SetValue(obj, Read(child, field.FieldType));
            }
        }

        private static object Read(XElement el, Type type)
        {
            var cls = el.Attribute("Class")?.Value;
            if (cls != null) type = FindType(cls);
            if (type == typeof(string)) return el.Value;
            if (type == typeof(Type)) return FindType(el.Value);
            if (typeof(Def).IsAssignableFrom(type)) return Lookup(type, el.Value);
            if (type.IsEnum) return Enum.Parse(type, el.Value);
            if (type.IsPrimitive) return Convert.ChangeType(el.Value, type, CultureInfo.InvariantCulture);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var li in el.Elements("li")) list.Add(Read(li, type.GetGenericArguments()[0]));
                return list;
            }

            var obj = Activator.CreateInstance(type);
            if (!type.IsValueType)
            {
                Fill(obj, el);
                return obj;
            }

            // Vectors and cells are written as (x, y, z).
            var parts = el.Value.Trim('(', ')', ' ').Split(',');
            for (var i = 0; i < parts.Length; i++)
            {
                var field = type.GetField("xyz"[i].ToString());
                field.SetValue(obj, Convert.ChangeType(parts[i].Trim(), field.FieldType, CultureInfo.InvariantCulture));
            }
            return obj;
        }
    }
}
