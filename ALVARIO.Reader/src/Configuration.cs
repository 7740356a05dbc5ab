namespace ALVARIO.Reader {
    internal class Configuration {
        /// <summary>
        /// Values without a unit comment are also milliseconds where used as timer periods.
        /// </summary>
        public const int WAIT_BEFORE_READ = 200;
        public const int WAIT_FOR_RESPONSE = 500;

        public const int STATUS_TIME_CHECK = 100; // [ms]
        public const int STATUS_TIME_RECONNECT = 1000; // [ms]

        public const int REPEAT_ENROLL = 1500; // [ms] repeat enroll after read - sleep between

        public const int READ_TIME = 50; // [ms]

        public const int CHECK_IN_FIELD_TIMER = 2000;
        public const int CHECK_IN_FIELD_TIMER_CONFIRM = 3000;
    }
}
