/*
 * Holds the settings of a scheduled dimming feature as a dictionary of named parameters: a
 * midnight offset, a time-based flag, a minimum dim level, an override flag and a schedule of
 * scenes, each scene holding a time, a dim level and a fade time. The typed properties read their
 * values by casting dictionary entries, so the dictionary must be built before any of them is
 * touched. Scene times sit on a fixed default date, and a night schedule that crosses midnight
 * moves its early-morning scenes to the following day so that sorting keeps them in play order.
 * InitTimeBasedValue and NewSchedule edit a clone of the schedule and copy it back in one step.
 * Checking and correcting a schedule are handed to DynadimmerScheduleHelper through delegates.
 */
using DeviceLayerInterface;
using FeatureGenerics;
using FeatureGenerics.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FeatureDynadimmer
{
    public class DynadimmerViewModelData : FeatureViewModel
    {
        public DynadimmerViewModelData(string featureId, string readableName, int featureVersion = 1, int? featureIdExtension = null) :
            base(featureId, readableName, featureVersion, featureIdExtension)
        {
            FillStartOfGraph = true;
            // The parameter properties below cast entries of Parameters, so the dictionary has to
            // exist before their ranges and defaults are set.
            InitializeParameterDictionary();
            MidnightOffset.Max = MAX_MIDNIGHT_OFFSET;
            MidnightOffset.Min = MIN_MIDNIGHT_OFFSET;
            MidnightOffset.Value = 0;

            MinDimLevel.Max = MAX_MIN_DIM_LEVEL;
            MinDimLevel.Min = 0;
            MinDimLevel.Value = 0;

            TimeBased.Value = false;

            MaxNumberOfScenes = DEFAULT_MAX_NUMBER_OF_SCENES;

            _enabled = false;

            OverrideEnabled.Value = false;

            TimeBasedType = DynadimTimeBased.Countrywide;
            HasOverride = false;

            ClipToMinDimLevel = false;

            ValidateModelDelegate = DynadimmerScheduleHelper.ValidateSchedule;
            CorrectModelDelegate = DynadimmerScheduleHelper.SortAndClipSchedule;
        }

        /// <summary>
        /// Used only by Clone. The dictionary is rebuilt first so that the new instance holds its
        /// own entries when base.Copy runs. MaxNumberOfScenes, NumberOfScenes, HasFadeTime and
        /// ClipToMinDimLevel are carried over here, while the public Copy override carries only
        /// FillStartOfGraph, TimeBasedType and HasOverride.
        /// </summary>
        private DynadimmerViewModelData(DynadimmerViewModelData model) :
            base(model.FeatureId, model.ReadableName, model.FeatureVersion, model.FeatureIdExtension)
        {
            HasOverride = model.HasOverride;

            FillStartOfGraph = model.FillStartOfGraph;

            InitializeParameterDictionary();

            MaxNumberOfScenes = model.MaxNumberOfScenes;
            TimeBasedType = model.TimeBasedType;
            NumberOfScenes = model.NumberOfScenes;
            HasFadeTime = model.HasFadeTime;
            ClipToMinDimLevel = model.ClipToMinDimLevel;

            base.Copy(model);
            
            ValidateModelDelegate = DynadimmerScheduleHelper.ValidateSchedule;
            CorrectModelDelegate = DynadimmerScheduleHelper.SortAndClipSchedule;
        }

        public const int TIME_BASED_START_HOUR = 0;
        public const int TIME_BASED_END_HOUR = 24;

        public const int NOT_TIME_BASED_START_HOUR = 15;
        public const int NOT_TIME_BASED_END_HOUR = 8;

        internal const int DEFAULT_MAX_NUMBER_OF_SCENES = 5;

        /// <summary>
        /// These values come from LookupTable at type initialisation, not from constants.
        /// </summary>
        public static readonly int DEFAULT_YEAR = LookupTable.GetIntItem(5);
        public const int DEFAULT_MONTH = 1;
        public const int DEFAULT_DAY = 1;
        /// <summary>
        /// A new schedule therefore starts at the night start hour, whatever TimeBased holds.
        /// </summary>
        public const int DEFAULT_HOUR = NOT_TIME_BASED_START_HOUR;
        public static readonly int MAX_DIM_LEVEL = LookupTable.GetIntItem(85);
        public static readonly int DEFAULT_DIM_LEVEL = MAX_DIM_LEVEL;
        public const int DEFAULT_DIM_LEVEL_CHANGE = 10;
        public const int DEFAULT_TIME_INCREASE = 1;
        public static readonly int MIN_MIDNIGHT_OFFSET = LookupTable.GetIntItem(83);
        public static readonly int MAX_MIDNIGHT_OFFSET = LookupTable.GetIntItem(84);
        /// <summary>
        /// Equal to MAX_DIM_LEVEL, so the minimum dim level may be raised as far as the highest
        /// scene level.
        /// </summary>
        public static readonly int MAX_MIN_DIM_LEVEL = MAX_DIM_LEVEL;

        public int MaxNumberOfScenes { get; set; }
        public int NumberOfScenes { get; set; }
        public bool HasFadeTime { get; set; }
        public DynadimTimeBased TimeBasedType { get; set; }
        public bool HasOverride { get; set; }
        public bool FillStartOfGraph { get; set; }
        public bool ClipToMinDimLevel { get; set; }

        /// <summary>
        /// 15 to 8 spans the night across midnight; the time-based layout covers one whole day, 0
        /// to 24.
        /// </summary>
        public int StartHour => TimeBased.Value ? TIME_BASED_START_HOUR : NOT_TIME_BASED_START_HOUR;
        public int EndHour => TimeBased.Value ? TIME_BASED_END_HOUR : NOT_TIME_BASED_END_HOUR;

        /// <summary>
        /// Each accessor fails if the key is missing or if the entry holds another parameter type,
        /// so the keys must match those in InitializeParameterDictionary.
        /// </summary>
        public Parameter<int> MidnightOffset => (Parameter<int>)Parameters[DynadimParameters.MidnightOffset];
        public Parameter<bool> OverrideEnabled => (Parameter<bool>)Parameters[DynadimParameters.Override];
        public Parameter<bool> TimeBased => (Parameter<bool>)Parameters[DynadimParameters.TimeBased];
        public Parameter<int> MinDimLevel => (Parameter<int>)Parameters[DynadimParameters.MinDimLevel];

        public ContainerParameter<DynadimScene> Schedule => (ContainerParameter<DynadimScene>)Parameters[DynadimParameters.Schedule];

        public override object Clone()
        {
            return new DynadimmerViewModelData(this);
        }

        public Dictionary<string, int> GetCountryList()
        {
            // ToDictionary throws if two catalog entries share a label.
            return FeatureCatalog.BuildCatalog().ToDictionary(country => country.Label, country => country.Level);
        }

        public void InitTimeBasedValue()
        {
            // A fixed mode sets the value (Never gives false, Always gives true); any other type
            // keeps the value that was read, loaded or chosen, before the steps are rewritten.
            if (TimeBasedType == DynadimTimeBased.Never || TimeBasedType == DynadimTimeBased.Always)
            {
                TimeBased.Value = TimeBasedType == DynadimTimeBased.Always;
            }

            // The scenes are rewritten on a clone and applied through Schedule.Copy at the end, so
            // the schedule changes in one step rather than scene by scene.
            var cloned = (ContainerParameter<DynadimScene>)Schedule.Clone();
            foreach (var scene in cloned.Parameters)
            {
                //time based: every scene lies on the same day
                if (TimeBased.Value)
                {
                    // The date resets to the default day and the seconds are dropped, for example
                    // a scene at day 2 03:30:20 becomes day 1 03:30:00.
                    scene.Time.Value = new DateTime(
                        DEFAULT_YEAR,
                        DEFAULT_MONTH,
                        DEFAULT_DAY,

                        scene.Time.Value.Hour,
                        scene.Time.Value.Minute,
                        0);

                    continue;
                }

                //not time based: scenes before the start hour belong to the next day
                var time = scene.Time.Value;
                // With StartHour 15, a scene at day 1 03:00 moves to day 2 03:00, while a scene at
                // day 1 16:00 stays put, and one already on day 2 is left alone. The first test
                // holds for every hour because it compares against zero.
                if (time.Hour >= TIME_BASED_START_HOUR &&
                    time.Hour < StartHour &&
                    time.Day == DEFAULT_DAY)
                {
                    scene.Time.Value = new DateTime(
                        DEFAULT_YEAR,
                        DEFAULT_MONTH,
                        DEFAULT_DAY + 1,

                        time.Hour,
                        time.Minute,
                        0);
                }
            }
            // The sort uses the scenes' own ordering. After the move, early-morning scenes fall
            // after the evening ones.
            cloned.Parameters.Sort();

            Schedule.Copy(cloned);
        }

        public void AddScene()
        {
            var newScene = new DynadimScene();
            var count = Schedule.Parameters.Count;
            // With no scenes, the first one starts at the current start hour on the default day,
            // at full level.
            if (count <= 0)
            {
                newScene.Time.Value = new DateTime(
                    DEFAULT_YEAR,
                    DEFAULT_MONTH,
                    DEFAULT_DAY,

                    StartHour,
                    0,
                    0);

                newScene.DimLevel.Value = MAX_DIM_LEVEL;
            }
            else
            {
                // The new scene follows the last scene in list order, which is not necessarily the
                // latest time.
                var lastScene = Schedule.Parameters.Last();

                // The level wraps through the modulo, so a last level of MAX_DIM_LEVEL minus 10
                // gives 0. Adding an hour can cross into the next day, for example day 1 23:00
                // becomes day 2 00:00.
                newScene.DimLevel.Value = (lastScene.DimLevel.Value + DEFAULT_DIM_LEVEL_CHANGE) % MAX_DIM_LEVEL;
                newScene.Time.Value = lastScene.Time.Value.AddHours(DEFAULT_TIME_INCREASE);
            }

            newScene.FadeTime.Value = 0;

            // The scene is added to the live schedule directly rather than through a clone.
            Schedule.Parameters.Add(newScene);
        }

        public void NewSchedule()
        {
            var clonedSchedule = (ContainerParameter<DynadimScene>)Schedule.Clone();
            // Clearing the clone and copying it back replaces every existing scene with one
            // default scene.
            clonedSchedule.Parameters.Clear();

            var scene = new DynadimScene();
            scene.DimLevel.Value = DEFAULT_DIM_LEVEL;
            scene.Time.Value = new DateTime(DEFAULT_YEAR, DEFAULT_MONTH, DEFAULT_DAY, DEFAULT_HOUR, 0, 0);
            scene.FadeTime.Value = 0;
            clonedSchedule.Parameters.Add(scene);

            Schedule.Copy(clonedSchedule);
        }

        public override bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
        {
            DynadimmerViewModelData model = other as DynadimmerViewModelData;

            if (model == null) return false;

            // This uses the non-short-circuit &, so both sides are always evaluated. Enable state
            // and configuration are only compared when their flags ask for it.
            bool equals = (HasEnabled == model.HasEnabled & FeatureVersion == model.FeatureVersion);
            if (compareEnable)
                equals &= (FeatureEnabled == model.FeatureEnabled);
            if (compareConfiguration)
            {
                equals &= HasFadeTime == model.HasFadeTime;
                equals &= HasOverride == model.HasOverride;
                equals &= EndHour == model.EndHour;
                equals &= StartHour == model.StartHour;
                equals &= FillStartOfGraph == model.FillStartOfGraph;
                equals &= TimeBasedType == model.TimeBasedType;

                // MinDimLevel is left out of the parameter comparison, so models that differ only
                // in it compare as equal here.
                List<string> excludedParameters = new List<string>
                {
                    DynadimParameters.MinDimLevel,
                };
                equals &= ParametersAreEqualExcept(excludedParameters,    model);
            }
            return equals;
        }

        public override void Copy(FeatureViewModel model)
        {
            DynadimmerViewModelData viewModelData = model as DynadimmerViewModelData;

            // Mixing feature types is rejected with an exception rather than copied partially.
            if (viewModelData == null) throw new ArgumentException("Can only copy DynadimmerViewModelData objects!");

            FillStartOfGraph = viewModelData.FillStartOfGraph;
            TimeBasedType = viewModelData.TimeBasedType;
            HasOverride = viewModelData.HasOverride;

            base.Copy(viewModelData);
            // Listeners are notified only after base.Copy, so they see the copied parameter
            // values.
            InvokeViewModelChanged(false);
        }

        /// <summary>
        /// Only the configuration flags and the derived hours are compared here, not the parameter
        /// values. StartHour and EndHour differ only when the TimeBased values differ.
        /// </summary>
        public override bool ExtendedEquals(FeatureViewModel other)
        {
            DynadimmerViewModelData model = other as DynadimmerViewModelData;

            if (model == null) return false;

            var equals = HasFadeTime == model.HasFadeTime &&
                         TimeBasedType == model.TimeBasedType &&
                         HasOverride == model.HasOverride &&
                         FillStartOfGraph == model.FillStartOfGraph &&
                         StartHour == model.StartHour &&
                         EndHour == model.EndHour;
                
            return equals;
        }

        /// <summary>
        /// The method replaces the whole dictionary, which is why the constructors set their
        /// defaults and copied values after calling it. It is sealed because the constructors call
        /// it.
        /// </summary>
        public override sealed void InitializeParameterDictionary()
        {
            Parameters = new Dictionary<string, Parameter>
            {
                { DynadimParameters.MidnightOffset, new Parameter<int>(DynadimParameters.MidnightOffset, Strings.LocalizedTextOne) { Unit = FeatureGenericStrings.ViewModel_Minutes } },
                { DynadimParameters.TimeBased, new Parameter<bool>(DynadimParameters.TimeBased, Strings.LocalizedTextEight) },
                { DynadimParameters.MinDimLevel, new Parameter<int>(DynadimParameters.MinDimLevel, Strings.LocalizedTextTwo) { Unit = FeatureGenericStrings.ViewModel_Percentage } },
                { DynadimParameters.Schedule, new ContainerParameter<DynadimScene>(DynadimParameters.Schedule, String.Empty) },
                { DynadimParameters.Override, new Parameter<bool>(DynadimParameters.Override, Strings.LocalizedTextThree) }
            };
        }
    }
}
