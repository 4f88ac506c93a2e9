/*
 * Maps two color enums to "r,g,b" strings and formats them as CSS rgba() values. An instance
 * starts fixed on one DefaultColor or one GallerelColor. MoveNext then steps through a cyclic list
 * of GallerelColors, built lazily into a ConcreteAggregate from SetColors input or a six-color
 * default. A ConcreteIterator walks that list and is discarded at the last item, so the next call
 * starts over. Once MoveNext runs, the instance stays in Gallerel mode for GetRGBA and
 * IsLightColor.
 */
using System.Collections;
using System.Collections.Generic;

namespace VALRITO.Models.Generic.Metrics.Colors
{
    public class ColorPallet
    {
        /// <summary>
        /// _defaultColor is set only by the DefaultColor constructor; _useGallerelColors chooses
        /// which of the two color fields the instance methods read.
        /// </summary>
        private readonly DefaultColor _defaultColor;
        private GallerelColor _gallerelColor;
        private bool _useGallerelColors;

        /// <summary>
        /// Lazy state for MoveNext: _aggregate is rebuilt from _gallerelColors when null, and
        /// _iterator is null between cycles.
        /// </summary>
        private Iterator _iterator;
        private ConcreteAggregate _aggregate;
        private List<GallerelColor> _gallerelColors;

        public ColorPallet(DefaultColor defaultColor)
        {
            _defaultColor = defaultColor;
            _useGallerelColors = false;
        }

        public ColorPallet(GallerelColor gallerelColor)
        {
            _gallerelColor = gallerelColor;
            _useGallerelColors = true;
        }

        /// <summary>
        /// Any value not listed falls back to "0,0,0".
        /// </summary>
        public string GetColor(DefaultColor color)
        {
            string str = "0,0,0";
            if (color == DefaultColor.IM_Blue)
                str = "0,130,202";
            else if (color == DefaultColor.IM_Yellow)
                str = "230,198,1";
            else if (color == DefaultColor.IM_Red)
                str = "220,0,0";
            else if (color == DefaultColor.IM_LightGray)
                str = "190,190,190";
            else if (color == DefaultColor.IM_Gray)
                str = "127,127,127";
            else if (color == DefaultColor.IM_Green)
                str = "81,163,127";
            else if (color == DefaultColor.Red)
                str = "255,99,132";
            else if (color == DefaultColor.Blue)
                str = "54,162,235";
            else if (color == DefaultColor.Yellow)
                str = "255,206,86";
            else if (color == DefaultColor.Green)
                str = "75,192,192";
            else if (color == DefaultColor.Purple)
                str = "153,102,255";
            else if (color == DefaultColor.Orange)
                str = "255,159,64";
            else if (color == DefaultColor.Gray)
                str = "201,203,207";
            return str;
        }

        /// <summary>
        /// Only Gallerel_Secondary and Gallerel_Light, or IM_LightGray, count as light. The flag
        /// set at construction or by MoveNext decides which enum is checked.
        /// </summary>
        internal bool IsLightColor()
        {
            if (_useGallerelColors)
            {
                return _gallerelColor == GallerelColor.Gallerel_Secondary || _gallerelColor == GallerelColor.Gallerel_Light;
            }

            return _defaultColor == DefaultColor.IM_LightGray;
        }

        /// <summary>
        /// Gallerel_Danger and Red map to the same triple. Any value not listed falls back to
        /// "0,0,0", the same as Black.
        /// </summary>
        public string GetColor(GallerelColor color)
        {
            string str = "0,0,0";
            if (color == GallerelColor.Gallerel_Primary)
                str = "80,78,77";
            else if (color == GallerelColor.Gallerel_Secondary)
                str = "218,217,211";
            else if (color == GallerelColor.Gallerel_F_Red)
                str = "240,131,114";
            else if (color == GallerelColor.Gallerel_F_Green)
                str = "181,217,215";
            else if (color == GallerelColor.Gallerel_F_Orange)
                str = "254,224,188";
            else if (color == GallerelColor.Gallerel_F_Blue)
                str = "190,200,223";
            else if (color == GallerelColor.Gallerel_Dark)
                str = "55,53,52";
            else if (color == GallerelColor.Gallerel_Light)
                str = "237,236,233";
            else if (color == GallerelColor.Gallerel_Danger)
                str = "225,80,70";
            else if (color == GallerelColor.Gallerel_Success)
                str = "104,161,155";
            else if (color == GallerelColor.Gallerel_Warning)
                str = "243,150,85";
            else if (color == GallerelColor.Gallerel_Info)
                str = "117,136,172";
            else if (color == GallerelColor.Blue)
                str = "0,123,255";
            else if (color == GallerelColor.Indigo)
                str = "102,16,242";
            else if (color == GallerelColor.Purple)
                str = "111,66,193";
            else if (color == GallerelColor.Pink)
                str = "232,62,140";
            else if (color == GallerelColor.Red)
                str = "225,80,70";
            else if (color == GallerelColor.Orange)
                str = "253,126,20";
            else if (color == GallerelColor.Yellow)
                str = "255,193,7";
            else if (color == GallerelColor.Green)
                str = "40,167,69";
            else if (color == GallerelColor.Teal)
                str = "32,201,151";
            else if (color == GallerelColor.Cyan)
                str = "23,162,184";
            else if (color == GallerelColor.White)
                str = "255,255,255";
            else if (color == GallerelColor.Gray)
                str = "108,117,125";
            else if (color == GallerelColor.GrayDark)
                str = "52,58,64";
            else if (color == GallerelColor.Black)
                str = "0,0,0";
            return str;
        }

        /// <summary>
        /// Alpha is clamped to 0..1 and printed with at most two decimals, with commas turned into
        /// dots for cultures that use a decimal comma. IM_Blue at 0.5 gives "rgba(0,130,202,0.5)",
        /// and 1.7 gives "rgba(0,130,202,1)".
        /// </summary>
        public string GetRGBA(float alfa = 1f)
        {
            if (_useGallerelColors)
            {
                return GetRGBA(_gallerelColor, alfa);
            }
            else
            {
                if (alfa > 1f)
                    alfa = 1f;
                else if (alfa < 0f)
                    alfa = 0f;

                return "rgba(" + GetColor(_defaultColor) + "," + string.Format("{0:0.##}", alfa).Replace(",", ".") + ")";
            }
        }

        private string GetRGBA(GallerelColor gallerelColor, float alfa)
        {
            if (alfa > 1f)
                alfa = 1f;
            else if (alfa < 0f)
                alfa = 0f;

            return "rgba(" + GetColor(gallerelColor) + "," + string.Format("{0:0.##}", alfa).Replace(",", ".") + ")";
        }

        /// <summary>
        /// Advances first and then formats the new color, so the first call returns the first list
        /// entry, not the constructor's color.
        /// </summary>
        public string GetNext(float alfa = 1f)
        {
            MoveNext();
            return GetRGBA(_gallerelColor, alfa);
        }

        /// <summary>
        /// With the default list, calls one to six give Gallerel_F_Green, Gallerel_Primary,
        /// Gallerel_F_Orange, Gallerel_F_Blue, Gallerel_F_Red and Gallerel_Secondary. The sixth
        /// call leaves the iterator on its last item, so it is dropped, and the seventh starts
        /// again at Gallerel_F_Green. A one-item list returns that item on every call.
        /// </summary>
        public void MoveNext()
        {
            if (_aggregate == null)
                _aggregate = CreateAggregate();

            GallerelColor color;
            if (_iterator == null)
            {
                _iterator = _aggregate.CreateIterator();
                color = (GallerelColor)_iterator.First();
                if (_iterator.IsDone())
                    _iterator = null;
            }
            else
            {
                color = (GallerelColor)_iterator.Next();
                if (_iterator.IsDone())
                    _iterator = null;
            }

            _gallerelColor = color;
            _useGallerelColors = true;
        }

        /// <summary>
        /// Resets only the aggregate, so an iterator already in progress keeps walking the old
        /// items until it wraps; the new list takes effect from the next cycle. With an empty list,
        /// that cycle's First throws ArgumentOutOfRangeException.
        /// </summary>
        public void SetColors(List<GallerelColor> gallerelColors)
        {
            _gallerelColors = gallerelColors;
            _aggregate = null;
        }

        /// <summary>
        /// Returns MoveNext to the six-color default, with the same delayed effect as SetColors.
        /// </summary>
        public void ClearColors()
        {
            _gallerelColors = null;
            _aggregate = null;
        }

        /// <summary>
        /// Copies the list into the aggregate in index order. The list is read when the aggregate
        /// is built, not when SetColors is called, so changes made in between are picked up.
        /// </summary>
        private ConcreteAggregate CreateAggregate()
        {
            ConcreteAggregate concreteAggregate = new ConcreteAggregate();
            if (_gallerelColors == null)
            {
                concreteAggregate[0] = GallerelColor.Gallerel_F_Green;
                concreteAggregate[1] = GallerelColor.Gallerel_Primary;
                concreteAggregate[2] = GallerelColor.Gallerel_F_Orange;
                concreteAggregate[3] = GallerelColor.Gallerel_F_Blue;
                concreteAggregate[4] = GallerelColor.Gallerel_F_Red;
                concreteAggregate[5] = GallerelColor.Gallerel_Secondary;
            }
            else
            {
                for (int i = 0; i < _gallerelColors.Count; i++)
                {
                    concreteAggregate[i] = _gallerelColors[i];
                }
            }

            return concreteAggregate;
        }
    }

    internal abstract class Aggregate
    {
        public abstract Iterator CreateIterator();
    }

    /// <summary>
    /// ArrayList-backed store that ConcreteIterator reads by index.
    /// </summary>
    internal class ConcreteAggregate : Aggregate
    {
        private readonly ArrayList _items = new ArrayList();

        public override Iterator CreateIterator()
        {
            return new ConcreteIterator(this);
        }

        public int Count => _items.Count;

        /// <summary>
        /// The setter inserts rather than replaces. Filling indexes 0, 1, 2 in order appends, but
        /// assigning an index that already exists shifts later items up and increases Count.
        /// </summary>
        public object this[int index]
        {
            get
            {
                return _items[index];
            }
            set
            {
                _items.Insert(index, value);
            }
        }
    }

    internal abstract class Iterator
    {
        public abstract object First();
        public abstract object Next();
        public abstract bool IsDone();
        public abstract object CurrentItem();
    }

    /// <summary>
    /// Forward-only cursor: First reads index 0 without moving, and Next pre-increments but returns
    /// null once at the last item. IsDone is already true while on the last item, not only after
    /// passing it.
    /// </summary>
    internal class ConcreteIterator : Iterator
    {
        private readonly ConcreteAggregate _aggregate;
        private int _current;

        public ConcreteIterator(ConcreteAggregate aggregate)
        {
            _aggregate = aggregate;
        }

        public override object First()
        {
            return _aggregate[0];
        }

        public override object Next()
        {
            object first = null;
            if (_current < _aggregate.Count - 1)
                first = _aggregate[++_current];
            return first;
        }

        public override object CurrentItem()
        {
            return _aggregate[_current];
        }

        public override bool IsDone()
        {
            return _current >= _aggregate.Count - 1;
        }
    }
}
