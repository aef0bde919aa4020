/*
 * Tracks progress from Min up to a clamped Max and shows it as a percentage, a time-left estimate
 * and a text bar. Increment moves Position and then asks IsFinished, which stamps EndTime the
 * first time Position reaches Max. GetTimeLeft and GetDuration both read that stamp.
 * DrawBarColoured writes caret-digit pairs, the form Log.QuakePrint reads as console colours.
 */
using System;

namespace DNA {
    public class ConsoleMeter {
        double Min = 0;
        double Max = 100;
        double Position = 0;
        DateTime StartTime = DateTime.Now;
        DateTime? EndTime = null;
        double BarCount = 16;
        int[] ColorGradient = new int[5] { 4, 5, 6, 7, 8 };
        public ConsoleMeter() { }
        public ConsoleMeter(double max, int barSize = 16) {
            Max = max;
            BarCount = barSize;
        }
        public bool Increment(double incr = 1.0) {
            // Position is clamped at Max so that IsFinished's exact equality test can match. For
            // example, 95 plus 10 with Max 100 stops at 100.
            Position = Position + incr > Max ? Max : Position + incr;
            return IsFinished();
        }
        public ConsoleMeter Start() {
            StartTime = DateTime.Now;
            return this;
        }
        public double GetPercentage() {
            double range = Max - Min;
            double raw = Position - Min;
            return (raw / range) * 100.0;
        }
        public TimeSpan GetTimeLeft() {
            if(EndTime != null) return new TimeSpan();
            var runtime = DateTime.Now - StartTime;
            double elapsedSeconds = runtime.TotalSeconds;
            double percentageFinished = GetPercentage();
            // Elapsed seconds divided by percent done gives seconds per percent, and the next line
            // multiplies that by 100 for the projected total. At 30 s and 25%, that is 1.2 s per
            // percent and 120 s in all, so 90 s remain. At 0% the tiny divisor gives a very large
            // estimate instead of a division by zero.
            double calculateseconds = elapsedSeconds / (percentageFinished == 0 ? .000001 : percentageFinished);
            var finish = StartTime.AddSeconds(calculateseconds * 100);
            return finish - DateTime.Now;
        }
        public TimeSpan? GetDuration() {
            return EndTime == null ? null as TimeSpan? : (EndTime - StartTime);
        }

        public bool IsFinished() {
            if(Position == Max) {
                if(EndTime == null) EndTime = DateTime.Now;
                return true;
            }
            return false;
        }

        public override string ToString() {
            return $"{GetPercentage()}%";
        }
        public string DrawBar(char foreground = '#', char background = '-', char left = '[', char right = ']') {
            double percent = GetPercentage();
            // The filled count truncates. With 16 bars at 50% it is 8, so slots 1 to 8 get the
            // foreground and 9 to 16 the background.
            int barSetting = (int)(BarCount * (percent / 100.0));
            char[] chars = new char[(int)(BarCount + 2.0)];
            chars[0] = left;
            chars[chars.Length - 1] = right;

            for(int i = 1; i < chars.Length - 1; i++) chars[i] = i > barSetting ? background : foreground;
            return new string(chars);
        }
        public string DrawBarColoured(char foreground = '#', char background = '-', char left = '[', char right = ']') {
            double percent = GetPercentage();
            int barSetting = (int)(BarCount * (percent / 100.0));
            // Extra room is added for a two-character colour code for each gradient step; a bar
            // with fewer slots than steps has one step a slot.
            char[] chars = new char[(int)(BarCount + 2.0 + Math.Min(BarCount, ColorGradient.Length)*2)];
            chars[0] = left;
            chars[chars.Length - 1] = right;

            // Steps are spaced BarCount / steps slots apart, using integer division. With 16 slots
            // and 5 steps the spacing is 3, so codes go before slots 0, 3, 6, 9 and 12, and the
            // 28-character array fills exactly.
            int interval = Math.Max(1, (int)(BarCount / ColorGradient.Length));
            for(int i = 1, slot = 0; i < chars.Length - 1; slot++) {
                if(slot % interval == 0 && slot / interval < ColorGradient.Length) {
                    chars[i++] = '^';
                    chars[i++] = ColorGradient[slot / interval].ToString()[0];
                }
                chars[i++] = slot >= barSetting ? background : foreground;
            }
            return new string(chars);
        }
    }
}
