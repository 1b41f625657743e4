namespace LorreTro.Manager.Interfaces
{
    public class TaskDetail
    {
        public TaskDetail(string option, string description)
        {
            Option = option;
            Description = description;
        }

        public string Option { get;}
        public string Description { get; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Option ?? string.Empty, Description ?? string.Empty);
        }
    }
}
