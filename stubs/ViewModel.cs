// Stand-in for the host program's view-model framework (FeatureGenerics.ViewModel): parameters
// with limits and a status, containers of parameters, and the feature view model the host edits.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FeatureGenerics.ViewModel
{
    public enum ParameterStatus { Ok, Error }

    public class SerializedFeatureItemData
    {
        public SerializedFeatureItemData(string name, string value, string unit, List<SerializedFeatureItemData> itemValues)
        {
            Name = name;
            Value = value;
            Unit = unit;
            ItemValues = itemValues ?? new List<SerializedFeatureItemData>();
        }

        public string Name { get; }
        public string Value { get; }
        public string Unit { get; }
        public List<SerializedFeatureItemData> ItemValues { get; }
    }

    public static class ViewModelUtility
    {
        /// <summary>Error if any parameter is in error; the message is the first error's.</summary>
        public static ParameterStatus GetCombinedStatus(List<Parameter> parameters, ref string message)
        {
            Parameter failed = parameters.FirstOrDefault(p => !p.IsValid);
            message = failed == null ? string.Empty : failed.StatusMessage;
            return failed == null ? ParameterStatus.Ok : ParameterStatus.Error;
        }
    }

    public abstract class Parameter : ICloneable
    {
        protected ParameterStatus _status;
        protected string _message = string.Empty;

        protected Parameter(string name, string readableName)
        {
            Name = name;
            ReadableName = readableName;
        }

        public event EventHandler Changed;

        public string Name { get; }
        public string ReadableName { get; }
        public ParameterStatus Status { get { return _status; } set { _status = value; } }
        public string StatusMessage { get { return _message; } set { _message = value; } }
        public virtual bool IsValid { get { return _status != ParameterStatus.Error; } }

        public abstract void Copy(Parameter other);
        public abstract object Clone();
        public abstract bool Equals(Parameter other);
        public abstract void Clip();
        public abstract void Validate();
        public abstract SerializedFeatureItemData Serialize();

        protected void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Parameter<T> : Parameter
    {
        private T _value, _min, _max;
        private bool _hasMin, _hasMax;

        public Parameter(string name, string readableName) : base(name, readableName)
        {
        }

        public T Value { get { return _value; } set { _value = value; OnChanged(); } }
        public T Min { get { return _min; } set { _min = value; _hasMin = true; } }
        public T Max { get { return _max; } set { _max = value; _hasMax = true; } }
        public string Unit { get; set; }

        private bool BelowMin => _hasMin && Comparer<T>.Default.Compare(_value, _min) < 0;
        private bool AboveMax => _hasMax && Comparer<T>.Default.Compare(_value, _max) > 0;

        public override void Copy(Parameter other)
        {
            var parameter = (Parameter<T>)other;
            _min = parameter._min;
            _max = parameter._max;
            _hasMin = parameter._hasMin;
            _hasMax = parameter._hasMax;
            Unit = parameter.Unit;
            _status = parameter._status;
            _message = parameter._message;
            Value = parameter._value;
        }

        public override object Clone()
        {
            var clone = new Parameter<T>(Name, ReadableName);
            clone.Copy(this);
            return clone;
        }

        public override bool Equals(Parameter other)
        {
            return other is Parameter<T> parameter && EqualityComparer<T>.Default.Equals(_value, parameter._value);
        }

        public override void Clip()
        {
            if (BelowMin)
                Value = _min;
            else if (AboveMax)
                Value = _max;
            Validate();
        }

        public override void Validate()
        {
            bool outside = BelowMin || AboveMax;
            _status = outside ? ParameterStatus.Error : ParameterStatus.Ok;
            _message = outside ? $"{Name} {_value} is outside [{_min}, {_max}]" : string.Empty;
        }

        public override SerializedFeatureItemData Serialize()
        {
            return new SerializedFeatureItemData(Name, Convert.ToString(_value), Unit, null);
        }
    }

    public class ParameterList<T> : List<T>
    {
        public ParameterList()
        {
        }

        public ParameterList(IEnumerable<T> items) : base(items)
        {
        }
    }

    public class ContainerParameter<T> : Parameter where T : Parameter
    {
        public ContainerParameter(string name, string readableName) : base(name, readableName)
        {
        }

        public ParameterList<T> Parameters { get; set; } = new ParameterList<T>();

        public override bool IsValid { get { return base.IsValid && Parameters.All(p => p.IsValid); } }

        public override void Copy(Parameter other)
        {
            var container = (ContainerParameter<T>)other;
            Parameters = new ParameterList<T>(container.Parameters.Select(p => (T)p.Clone()));
            _status = container._status;
            _message = container._message;
            OnChanged();
        }

        public override object Clone()
        {
            var clone = new ContainerParameter<T>(Name, ReadableName);
            clone.Copy(this);
            return clone;
        }

        public override bool Equals(Parameter other)
        {
            return other is ContainerParameter<T> container && Parameters.Count == container.Parameters.Count
                && Parameters.Zip(container.Parameters, (a, b) => a.Equals(b)).All(equal => equal);
        }

        public override void Clip()
        {
            Parameters.ForEach(p => p.Clip());
            _status = ViewModelUtility.GetCombinedStatus(Parameters.ToList<Parameter>(), ref _message);
        }

        public override void Validate()
        {
            Parameters.ForEach(p => p.Validate());
            _status = ViewModelUtility.GetCombinedStatus(Parameters.ToList<Parameter>(), ref _message);
        }

        public override SerializedFeatureItemData Serialize()
        {
            return new SerializedFeatureItemData(Name, string.Empty, string.Empty, Parameters.Select(p => p.Serialize()).ToList());
        }
    }

    public abstract class FeatureViewModel
    {
        protected bool _enabled;

        protected FeatureViewModel(string featureId, string readableName, int featureVersion, int? featureIdExtension)
        {
            FeatureId = featureId;
            ReadableName = readableName;
            FeatureVersion = featureVersion;
            FeatureIdExtension = featureIdExtension;
        }

        public event EventHandler ViewModelChanged;

        public string FeatureId { get; }
        public string ReadableName { get; }
        public int FeatureVersion { get; }
        public int? FeatureIdExtension { get; }
        public Dictionary<string, Parameter> Parameters { get; set; }
        public bool HasEnabled { get; set; } = true;
        public bool FeatureEnabled { get { return _enabled; } set { _enabled = value; } }
        public Action<FeatureViewModel> ValidateModelDelegate { get; set; }
        public Action<FeatureViewModel> CorrectModelDelegate { get; set; }
        public bool IsValid { get { return Parameters.Values.All(p => p.IsValid); } }

        public abstract object Clone();
        public abstract bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration);
        public abstract bool ExtendedEquals(FeatureViewModel other);
        public abstract void InitializeParameterDictionary();

        public void Validate()
        {
            foreach (Parameter parameter in Parameters.Values)
                parameter.Validate();
            ValidateModelDelegate?.Invoke(this);
        }

        public virtual void Copy(FeatureViewModel model)
        {
            foreach (KeyValuePair<string, Parameter> parameter in Parameters)
                parameter.Value.Copy(model.Parameters[parameter.Key]);
            HasEnabled = model.HasEnabled;
            _enabled = model._enabled;
        }

        public bool ParametersAreEqualExcept(List<string> excludedParameters, FeatureViewModel other)
        {
            return Parameters.Where(p => !excludedParameters.Contains(p.Key)).All(p => p.Value.Equals(other.Parameters[p.Key]));
        }

        public virtual void SubscribeEvents()
        {
            foreach (Parameter parameter in Parameters.Values)
                parameter.Changed += OnParameterChanged;
        }

        public virtual void UnsubscribeEvents()
        {
            foreach (Parameter parameter in Parameters.Values)
                parameter.Changed -= OnParameterChanged;
        }

        /// <summary>The host delays a change notice unless noTimeout is set; here it is raised at once.</summary>
        protected void InvokeViewModelChanged(bool noTimeout)
        {
            ViewModelChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnParameterChanged(object sender, EventArgs e)
        {
            InvokeViewModelChanged(false);
        }
    }
}
