using System;
using GalaSoft.MvvmLight;

namespace CapPerformer.Models.ConnectWithWebsite
{
    /// <summary>
    /// One step of sending the collection to the website, with its times and result.
    /// </summary>
    public class ConnectOperation : ObservableObject
    {
        private DateTime? _endTime;
        private bool? _result;
        private DateTime? _startTime;

        public ConnectOperation(string name)
        {
            Name = name;
        }

        public DateTime? EndTime { get => _endTime; private set => Set(ref _endTime, value); }

        public string Name { get; }

        /// <summary>
        /// Null while the step runs.
        /// </summary>
        public bool? Result { get => _result; set => Set(ref _result, value); }

        public DateTime? StartTime { get => _startTime; private set => Set(ref _startTime, value); }

        public void End()
        {
            EndTime = DateTime.Now;
        }

        public void Start()
        {
            StartTime = DateTime.Now;
        }
    }
}
