using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace Tests.StandardControls
{
    /// <summary>
    /// Starts Forms on the Android stand-in once, with main-thread work run inline, for the tests
    /// of the "Forms" collection (they share Application.Current).
    /// </summary>
    public class FormsFixture
    {
        public FormsFixture()
        {
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            Forms.Init(null, null);
            SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>
        /// The element and every element below it.
        /// </summary>
        public static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));
    }

    [CollectionDefinition("Forms")]
    public class FormsCollection : ICollectionFixture<FormsFixture>
    {
    }
}
