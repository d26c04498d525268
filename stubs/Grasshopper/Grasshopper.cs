// A plain stand-in for the Grasshopper SDK, which only runs inside Rhino: the members that the
// component calls or overrides, plus the host's part of building and solving a component.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Rhino.Geometry;

namespace GH_IO.Serialization
{
    public interface GH_IReader
    {
        bool ItemExists(string name);
        int GetInt32(string name);
    }

    public interface GH_IWriter
    {
        void SetInt32(string name, int value);
    }

    // A document chunk: the named values that a component writes and later reads back.
    public class GH_Chunk : GH_IReader, GH_IWriter
    {
        public Dictionary<string, int> Values { get; } = new();

        public bool ItemExists(string name) => Values.ContainsKey(name);
        public int GetInt32(string name) => Values[name];
        public void SetInt32(string name, int value) => Values[name] = value;
    }
}

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Grasshopper also has tree access, and it uses the access given to a parameter to decide how
    /// often to call SolveInstance; this stub ignores it and calls SolveInstance once per solution.
    /// </summary>
    public enum GH_ParamAccess { item, list }

    /// <summary>
    /// Grasshopper also has Blank and Remark levels; this stub keeps only Warning and Error.
    /// </summary>
    public enum GH_RuntimeMessageLevel { Warning, Error }

    public enum GH_Exposure { primary, secondary }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object? data);
        bool SetDataList(int index, IEnumerable data);
    }

    // An input or output of a component and the data it holds for one solution.
    public class GH_Param
    {
        public bool Optional;
        public List<object?> Data = new();
    }

    public class GH_ComponentParamServer
    {
        public List<GH_Param> Input { get; } = new();
        public List<GH_Param> Output { get; } = new();
    }

    public abstract class GH_DocumentObject
    {
        public static void Menu_AppendSeparator(ToolStrip menu)
        {
            menu.Items.Add(new ToolStripSeparator());
        }

        public static void Menu_AppendCustomItem(ToolStripDropDown menu, Control control)
        {
            menu.Items.Add(new ToolStripControlHost(control));
        }
    }

    public abstract class GH_Component : GH_DocumentObject
    {
        private readonly List<(GH_RuntimeMessageLevel level, string text)> messages = new();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            (Name, NickName, Category, SubCategory) = (name, nickname, category, subCategory);
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; }
        public string NickName { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public GH_ComponentParamServer Params { get; } = new();
        public Bitmap? Icon_24x24 => Icon;

        protected virtual Bitmap? Icon => null;
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        public abstract Guid ComponentGuid { get; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
        }

        /// <summary>
        /// These store and restore nothing in this stub, unlike Grasshopper, whose base methods
        /// handle the component's own saved state.
        /// </summary>
        public virtual bool Read(GH_IReader reader) => true;
        public virtual bool Write(GH_IWriter writer) => true;

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add((level, text));

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            messages.Where(m => m.level == level).Select(m => m.text).ToList();

        // Runs one solution over the inputs' data, after clearing the outputs and messages.
        public void ComputeData()
        {
            messages.Clear();
            Params.Output.ForEach(p => p.Data.Clear());
            SolveInstance(new DataAccess(Params));
        }

        // With no document to schedule it, a recompute runs the solution at once.
        public void ExpireSolution(bool recompute)
        {
            if (recompute) ComputeData();
        }

        public class GH_InputParamManager(List<GH_Param> parameters)
        {
            public GH_Param this[int index] => parameters[index];

            public void AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                parameters.Add(new GH_Param());

            public void AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane @default) =>
                parameters.Add(new GH_Param { Data = { @default } });
        }

        public class GH_OutputParamManager(List<GH_Param> parameters)
        {
            public void AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                parameters.Add(new GH_Param());

            public void AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                parameters.Add(new GH_Param());

            public void AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                parameters.Add(new GH_Param());
        }
    }

    internal class DataAccess(GH_ComponentParamServer server) : IGH_DataAccess
    {
        public bool GetData<T>(int index, ref T destination)
        {
            var data = server.Input[index].Data;
            if (data.Count == 0 || data[0] == null) return false;
            // A plain cast throws here when the item is of another type, unlike Grasshopper, which
            // tries to convert it and returns false when it can't.
            destination = (T)data[0]!;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var data = server.Input[index].Data;
            list.AddRange(data.Cast<T>());
            return data.Count > 0;
        }

        public bool SetData(int index, object? data)
        {
            server.Output[index].Data.Add(data);
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            server.Output[index].Data.AddRange(data.Cast<object?>());
            return true;
        }
    }
}
