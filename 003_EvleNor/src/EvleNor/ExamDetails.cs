/*
 * Serializable exam data: start and end time strings, attempts, time limit, scenario list.
 */
using System;

namespace EvleNor
{
    [Serializable]
    public class ExamDetails
    {
        public string start_time;
        public string end_time;
        public int num_attempts;
        public int time_limit;
        public int[] scenario_list;
    }
}
