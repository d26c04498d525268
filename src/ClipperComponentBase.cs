/*
 * An abstract GH_Component base that only passes its names and category through to the base
 * constructor.
 */
using Grasshopper.Kernel;

namespace ClipperTwo
{
    public abstract class ClipperComponentBase : GH_Component
    {
        protected ClipperComponentBase(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
        }
    }
}
