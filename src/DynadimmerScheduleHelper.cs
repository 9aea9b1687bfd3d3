/*
 * Checks and normalises a dimming schedule held on a DynadimmerViewModelData. ValidateSchedule
 * only marks errors: it sets Status and StatusMessage on single scene times or on the whole
 * schedule and changes no times. SortAndClipSchedule rewrites the schedule instead. It trims extra
 * scenes, shifts scene times onto day 1 or day 2 of DEFAULT_YEAR, clips the parameters, sorts the
 * scenes by time and pins the first scene to StartHour. Both methods throw ArgumentException when
 * the model is not a DynadimmerViewModelData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeatureGenerics;
using FeatureGenerics.ViewModel;
using FeatureDynadimmer;

internal static class DynadimmerScheduleHelper
{
    internal static void ValidateSchedule(FeatureViewModel viewModel)
    {
        var model = viewModel as DynadimmerViewModelData;

        if (model == null)
        {
            throw new ArgumentException(string.Format(FeatureGenericStrings.Validator_IncorrectModelProvided, "DynadimmerViewModelData"));
        }

        // Validate that every scene is not earlier than the previous one
        var ct = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 1, model.StartHour, 0, 0);
        // Each scene must be no earlier than the one before it, starting from StartHour on 1
        // January. The running time moves on even after an error, so only the scene that breaks
        // the order is marked, not the ones after it.
        foreach (var scene in model.Schedule.Parameters)
        {
            if (ct > scene.Time.Value)
            {
                scene.Time.Status    = ParameterStatus.Error;
                scene.Time.StatusMessage = DynadimStrings.Error_CollidingScenesTimes;
            }

            ct = scene.Time.Value;
        }

        // Validate the total number of scenes doesn't exceed the limit
        if (model.NumberOfScenes > model.MaxNumberOfScenes)
        {
            model.Schedule.Status = ParameterStatus.Error;
            model.Schedule.StatusMessage = DynadimStrings.Error_TooManySchedules;
            return;
        }

        // These count checks are tried in turn and stop at the first failure, so at most one
        // schedule-level message is set. NumberOfScenes and the list count are checked separately
        // against the same limit.
        if (model.Schedule.Parameters.Count == 0)
        {
            model.Schedule.Status = ParameterStatus.Error;
            model.Schedule.StatusMessage = DynadimStrings.Error_NoSchedules;
            return;
        }
        if (model.Schedule.Parameters.Count > model.MaxNumberOfScenes)
        {
            model.Schedule.Status = ParameterStatus.Error;
            model.Schedule.StatusMessage = DynadimStrings.Error_TooManyScenesPerDevice;
            return;
        }

        // When FillStartOfGraph is set, the first scene need not start at StartHour.
        if (model.FillStartOfGraph)
        {
            return;
        }

        // The first scene is edited as a copy and written back with Copy. The schedule takes the
        // same message, so it shows as failed.
        var scene1 = new DynadimScene(model.Schedule.Parameters[0]);

        //Check First scene start hour
        if (!(scene1.Time.Value.Minute == 0 && scene1.Time.Value.Hour == model.StartHour))
            {
                scene1.Time.Status = ParameterStatus.Error;
                scene1.Time.StatusMessage = DynadimStrings.Error_WrongSceneStartTime;
                model.Schedule.Parameters[0].Copy(scene1);
                model.Schedule.Status = ParameterStatus.Error;
                model.Schedule.StatusMessage = scene1.Time.StatusMessage;
            }
    }

    internal static void SortAndClipSchedule(FeatureViewModel viewModel)
    {
        var model = viewModel as DynadimmerViewModelData;

        if (model == null)
        {
            throw new ArgumentException(string.Format(FeatureGenericStrings.Validator_IncorrectModelProvided, "DynadimmerViewModelData"));
        }

        // If number of scenes > max, remove the last scenes
        if (model.Schedule.Parameters.Count > model.MaxNumberOfScenes)
        {
            ClipTooManyScenes(model);
        }

        ClipSceneTimes(model);

        model.MidnightOffset.Clip();
        model.MinDimLevel.Clip();
        model.TimeBased.Clip();
        model.Schedule.Clip();

        //Sort by time
        var sorted = model.Schedule.Parameters.OrderBy(x => x.Time.Value).ToList();

        model.Schedule.Parameters = new ParameterList<DynadimScene>(sorted);

        // No scenes left is an error
        if (model.Schedule.Parameters.Count == 0)
        {
            model.Schedule.Status = ParameterStatus.Error;
            model.Schedule.StatusMessage = DynadimStrings.Error_NoSchedules;
        }
        else
        {

            if (model.FillStartOfGraph)
            {
                return;
            }

            var firstScene = model.Schedule.Parameters[0];
            var time = firstScene.Time.Value;

            // Unless FillStartOfGraph is set, the earliest scene is moved to exactly StartHour:00
            // on day 1 and validated again.
            if (time.Hour != model.StartHour || time.Minute != 0)
            {
                firstScene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 1, model.StartHour, 0, 0, 0);
                firstScene.Validate();
            }
        }
    }

    private static void ClipTooManyScenes(DynadimmerViewModelData model)
    {
        // Remove scenes from the end until the limit is met.
        while (model.Schedule.Parameters.Count > model.MaxNumberOfScenes)
        {
            model.Schedule.Parameters.Remove(model.Schedule.Parameters.Last());
        }
    }

    /// <summary>
    /// Works on a clone and copies the result back in one step. Day 1 holds times from EndHour-1
    /// upward, and day 2 holds the earlier, after-midnight hours.
    /// </summary>
    private static void ClipSceneTimes(DynadimmerViewModelData model)
    {
        var newScenes = (ContainerParameter<DynadimScene>)model.Schedule.Clone();

        foreach (var scene in newScenes.Parameters)
        {
            // If time based, every scene is placed on the first day.
            if (model.TimeBased.Value)
            {
                var value = scene.Time.Value;
                if (value.Day == 1)
                {
                    continue;
                }

                scene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 1, value.Hour, value.Minute, 0, 0);
            }
            else
            {
                var value = scene.Time.Value;
                // Hours in [EndHour-1, StartHour) fall in the gap between the end and the start.
                // With StartHour 18 and EndHour 8, hour 16 gives 18-16=2 < 16-7=9, so the scene
                // moves to 18:00 on day 1.
                if (value.Hour >= model.EndHour - 1 && value.Hour < model.StartHour)
                {
                    // Move a scene outside the schedule to the nearest edge
                    var hour = value.Hour;
                    if (model.StartHour - hour < ( hour - (model.EndHour - 1)))
                    {
                        scene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 1, model.StartHour, 0, 0, 0);
                    }
                    else 
                    { 
                        scene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 2, model.EndHour - 1, 0, 0, 0);
                    }
                }

                // Hours below EndHour-1, or a time equal to Max, go on day 2. With EndHour 8,
                // 03:15 becomes 2 January 03:15.
                if (scene.Time.Value.Hour < model.EndHour - 1 || scene.Time.Value == scene.Time.Max)
                {
                    scene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 2, scene.Time.Value.Hour, scene.Time.Value.Minute, 0, 0);
                }
                else
                {
                    scene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 1, scene.Time.Value.Hour, scene.Time.Value.Minute, 0, 0);
                }
            }
        }

        model.Schedule.Copy(newScenes);
    }
}
