/*
 * Represents one schedule point made of a time, a dim level and a fade time, each a bounded
 * Parameter. All three are also registered in a name-keyed dictionary, and validity, equality,
 * validation, clipping and serialization iterate that dictionary instead of the fields. Scenes
 * order by their time value, so a sorted schedule is chronological. Copy transfers the three
 * values into an existing scene, while Clone builds a new scene from clones of them.
 */
using DeviceLayerInterface.FeatureProperties;
using FeatureGenerics;
using FeatureGenerics.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FeatureDynadimmer
{
    public class DynadimScene : Parameter, IComparable
    {
        /// <summary>
        /// Keyed by the DynadimParameters names and filled by AddParameters in both constructors,
        /// so every scene holds the same three entries.
        /// </summary>
        readonly Dictionary<string, Parameter> _parameters = new Dictionary<string, Parameter>();
        readonly Parameter<DateTime> _time = new Parameter<DateTime>(DynadimParameters.ScheduleTime,
            Strings.LocalizedTextSeven) { Unit = Strings.LocalizedTextNine };
        readonly Parameter<int> _dimLevel = new Parameter<int>(DynadimParameters.ScheduleLevel,
            Strings.LocalizedTextSix) { Unit = FeatureGenericStrings.ViewModel_Percentage };
        readonly Parameter<int> _fadeTime = new Parameter<int>(DynadimParameters.ScheduleFade,
            Strings.LocalizedTextFive) { Unit = FeatureGenericStrings.ViewModel_Seconds };

        public DynadimScene() : base(Strings.LocalizedTextFour, "")
        {
            AddParameters();

            // Time may range from midnight on the first of January to 07:00 on the second, so a
            // scene can fall after midnight into the following day.
            _time.Min = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 1, 0, 0, 0);
            _time.Max = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 2, 7, 0, 0);

            _dimLevel.Min = 0;
            _dimLevel.Max = LookupTable.GetIntItem(85);

            _fadeTime.Min = 0;
            _fadeTime.Max = LookupTable.GetIntItem(86);
        }

        /// <summary>
        /// The fields are replaced by clones before AddParameters runs, so the dictionary refers to
        /// the cloned parameters and not to the source's.
        /// </summary>
        public DynadimScene(DynadimScene scene) : base(scene.Name, scene.ReadableName)
        {
            _time = (Parameter<DateTime>)scene.Time.Clone();
            _dimLevel = (Parameter<int>)scene.DimLevel.Clone();
            _fadeTime = (Parameter<int>)scene.FadeTime.Clone();
            _status = scene.Status;
            _message = scene.StatusMessage;
            AddParameters();
        }

        public Parameter<DateTime> Time { get { return _time; } }
        public Parameter<int> DimLevel { get { return _dimLevel; } }
        public Parameter<int> FadeTime { get { return _fadeTime; } }

        public override bool IsValid
        {
            get
            {
                bool valid = true;

                // Every entry is checked without short-circuiting; the result is false if any
                // parameter is invalid and true when all are valid.
                foreach (var item in _parameters.Values)
                {
                    valid &= item.IsValid;
                }

                return valid;
            }
        }

        internal Dictionary<string, Parameter> Parameters { get { return _parameters; } }

        public override string ToString()
        {
            var value = string.Empty;

            value += $"{Time.Name}: {Time.Value}{Environment.NewLine}";
            value += $"{DimLevel.Name}: {DimLevel.Value}{Environment.NewLine}";
            value += $"{FadeTime.Name}: {FadeTime.Value}{Environment.NewLine}";

            return value;
        }

        public override void Copy(Parameter other)
        {
            // Throws InvalidCastException if other is not a DynadimScene; status and message are
            // not copied, unlike in the copy constructor.
            var scene = (DynadimScene)other;

            _time.Copy(scene.Time);
            _dimLevel.Copy(scene.DimLevel);
            _fadeTime.Copy(scene.FadeTime);
        }

        public override object Clone()
        {
            return new DynadimScene(this);
        }

        public override bool Equals(Parameter other)
        {
            var scene = other as DynadimScene;

            if (scene == null)
                return false;

            bool isEqual = true;
            // Looks up each key in the other scene; since both scenes register the same three
            // keys, the indexer finds every entry.
            foreach (var item in _parameters)
            {
                isEqual &= item.Value.Equals(scene.Parameters[item.Key]);
            }

            return isEqual;
        }

        /// <summary>
        /// Compares by time only: a scene earlier than obj returns -1, a later one returns 1, and
        /// equal times return 0. A non-scene obj raises InvalidCastException, and null raises
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = (DynadimScene)obj;
            if (other.Time.Value > Time.Value) return -1;
            if (other.Time.Value < Time.Value) return 1;
            return 0;
        }

        public override void Clip()
        {
            // Time is only validated, not clipped, and is left out of the combined status. Level
            // and fade are clipped into range, and only their statuses are combined into _status
            // and _message.
            var toBeClipped = new List<Parameter>();
            foreach (var item in _parameters)
            {
                if (item.Key != DynadimParameters.ScheduleTime)
                {
                    item.Value.Clip();
                    toBeClipped.Add(item.Value);
                }
                else
                    item.Value.Validate();
            }

            _status = ViewModelUtility.GetCombinedStatus(toBeClipped, ref _message);
        }

        public override void Validate()
        {
            foreach (var item in _parameters.Values)
            {
                item.Validate();
            }

            _status = ViewModelUtility.GetCombinedStatus(_parameters.Values.ToList<Parameter>(), ref _message);
        }

        public override SerializedFeatureItemData Serialize()
        {
            // Each registered parameter contributes one serialized item, in dictionary enumeration
            // order.
            var serialized = new SerializedFeatureItemData(ReadableName, "", "", null);
            foreach (var value in _parameters.Values)
                serialized.ItemValues.Add(value.Serialize());
            return serialized;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if this runs twice on the same scene, because
        /// the keys would repeat.
        /// </summary>
        private void AddParameters()
        {
            _parameters.Add(DynadimParameters.ScheduleTime, _time);
            _parameters.Add(DynadimParameters.ScheduleLevel, _dimLevel);
            _parameters.Add(DynadimParameters.ScheduleFade, _fadeTime);
        }
    }
}
