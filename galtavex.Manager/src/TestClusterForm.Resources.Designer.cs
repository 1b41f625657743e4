namespace LorreTro.Manager
{
    partial class TestClusterForm
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal TestClusterForm()
        {
        }

        /// <summary>
        /// Cached resource manager of this form's strings.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    var manager = new System.Resources.ResourceManager("LorreTro.Manager.TestClusterForm", typeof(TestClusterForm).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Culture used for resource lookups.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string Loading
        {
            get { return ResourceManager.GetString("Loading", resourceCulture); }
        }
    }
}
