/*
 * Tracks address allocation across memory pages keyed by prefix, each page holding regions tied to
 * an arbitrary reference object, and validation reports overlaps and regions past a page end.
 * Regions are added through the manager either relative to a page chosen by prefix or by absolute
 * address. A region given no start is placed after the highest end among its page's regions. Each
 * new region is also recorded in the manager's mapper list, so SetMapper must be called before any
 * region is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Configurator.FbCompiler
{
    public class MemoryRegion : IRegion
    {
        /// <summary>
        /// When start is null, the region goes after the furthest end among existing regions (e.g.
        /// regions 0x100+4 and 0x104+8 give 0x10C), or at the page start if the page is empty; the
        /// region is not yet in page.Regions, so it does not count itself.
        /// </summary>
        public MemoryRegion(MemoryPage page, ushort? start, ushort size, object Ref)
        {
            Start = start ?? (page.Regions.Count > 0 ? (ushort)page.Regions.Max(r => r.Start + r.Size) : page.Start);
            Size = size;
            this.Ref = Ref;
            this.Page = page;

            page.Manager._mapper.Add(new LegMapRecord(Ref, page, Start, Size));
        }
        public object Ref;
        public MemoryPage Page;
        public ushort Start { get; set; }
        public ushort Size { get; set; }
        public override string ToString()
        {
            return string.Format("{0}:{1} {2}", Start, Size, Ref);
        }
    }
    public class MemoryPage : IRegion
    {
        public MemoryPage(MemoryManager mgr, string caption, string prefix, ushort startAddress, ushort size)
        {
            this.Caption = caption;
            this.Size = size;
            this.Start = startAddress;
            this.Manager = mgr;
            this.Prefix = prefix;
        }
        public MemoryManager Manager { get; private set; }
        public readonly List<MemoryRegion> Regions = new List<MemoryRegion>();
        public string Caption { get; private set; }
        public ushort Size { get; private set; }
        public ushort Start { get; private set; }
        public string Prefix { get; private set; }

        public MemoryRegion AddRegion(ushort? startAddress, ushort size, object Ref)
        {
            var nr = new MemoryRegion(this, startAddress, size, Ref);
            Regions.Add(nr);
            return nr;
        }
        /// <summary>
        /// Each region is compared with every region in the list, itself included, and all of its
        /// intersections are reported. The first region that intersects or ends past Start+Size
        /// (e.g. 0x11C+8 on a page 0x100+0x20) stops the check with false. Only the upper bound is
        /// tested.
        /// </summary>
        public bool Validate(Action<string, object, object> onError = null)
        {
            var max = this.Start + this.Size;
            foreach (var r1 in Regions)
            {
                bool intc = false;
                foreach (var r2 in Regions)
                {
                    bool intersected = r2.Intersects(r1);
                    if (intersected && onError != null)
                    {
                        onError("Пересечение переменных в памяти {0} c {1}.", r1.Ref, r2.Ref);
                    }
                    intc |= intersected;
                }
                if (intc)
                    return false;
                if (r1.Start + r1.Size > max)
                {
                    if (onError != null)
                    {
                        onError("Переменные выходят за пределы памяти", r1.Ref, null);
                    }
                    return false;
                }
            }
            return true;
        }
    }
    public class MemoryManager
    {
        internal List<LegMapRecord> _mapper { get; set; }

        public readonly Dictionary<string, MemoryPage> Pages = new Dictionary<string, MemoryPage>();

        public MemoryPage AddPage(string Caption, string Prefix, ushort StartAddress, ushort Size)
        {
            var np = new MemoryPage(this, Caption, Prefix, StartAddress, Size);
            // A duplicate prefix makes Dictionary.Add throw.
            Pages.Add(Prefix, np);
            return np;
        }
        /// <summary>
        /// Every page is validated even after a failure, so all page errors get reported; the
        /// page-pair check then stops at the first intersecting pair, and it also pairs each page
        /// with itself.
        /// </summary>
        public bool Validate(Action<string, object, object> onError = null)
        {
            bool res = true;
            foreach (var p in Pages.Values)
            {
                if (!p.Validate(onError))
                {
                    res = false;
                }
            }

            if (Pages.Values.All(
                p => !Pages.Values.Any(
                    o=> {
                        bool i = o.Intersects(p);
                        if (i && onError != null) onError("Пересечение в памяти {0} c {1}", o, p);
                        return i;
                    }
                )
            ))
                return res;
            return false;
        }
        public void Clear()
        {
            Pages.Clear();
        }
        public MemoryRegion AddRegion(string prefix, ushort? startAddress, ushort size, object Ref)
        {
            var page = string.IsNullOrEmpty(prefix) || !Pages.ContainsKey(prefix) ? null : Pages[prefix];
            if (page != null)
            {
                // With a page found, startAddress is an offset from the page start, e.g. 0x10 on a
                // page at 0x200 becomes 0x210. An unknown prefix with an address falls through and
                // treats that address as absolute.
                return page.AddRegion(startAddress.HasValue ? (ushort?)(startAddress.Value + page.Start) : null, size, Ref);
            }
            if (startAddress.HasValue)
            {
                return AddRegion(startAddress.Value, size, Ref);
            }
            throw new IndexOutOfRangeException(string.Format("Не найдена страница с префиксом {0}", prefix));
        }
        public MemoryRegion AddRegion(ushort startAddress, ushort size, object Ref)
        {
            // Only the start address must fall inside a page; a region running past the page end
            // is accepted here and reported later by Validate.
            var page = Pages.Values.FirstOrDefault(pg => startAddress >= pg.Start && startAddress < pg.Start + pg.Size);
            if (page != null)
            {
                return page.AddRegion(startAddress, size, Ref);
            }
            throw new IndexOutOfRangeException(string.Format("Не найдена страница, содержащая начальный адрес {0}", startAddress));

        }
        public MemoryRegion GetRegion(object Ref)
        {
            // Matches by reference equality and returns null when no region holds Ref.
            return Pages.Values.SelectMany(p => p.Regions).FirstOrDefault(r => r.Ref == Ref);
        }

        internal void SetMapper(List<LegMapRecord> LegMap)
        {
            _mapper = LegMap;
        }
    }
}
