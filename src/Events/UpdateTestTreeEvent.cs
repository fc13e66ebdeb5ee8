/*
 * Event data carrying a test tree, a loop id and three flags. Unless passed, Is_update is false,
 * Is_test true and Is_calibration false, so by default the event marks a test and not a
 * calibration.
 */
namespace Server.Events
{
    public class UpdateTestTreeEvent : BaseEventArgs
    {
        public GlobalVariables.TestTreeType Test_tree;
        public bool Is_update;
        public bool Is_test;
        public bool Is_calibration;
        public int Loop_id;
        public UpdateTestTreeEvent(GlobalVariables.TestTreeType test_tree, int loop_id, bool is_update = false, bool is_test = true, bool is_calibration = false)
        {
            Test_tree = test_tree;
            Loop_id = loop_id;
            Is_update = is_update;
            Is_test = is_test;
            Is_calibration = is_calibration;
        }
    }
}
