// Stand-in for Plugin.StoreReview.CrossStoreReview: there is no app store off the device, so a
// review request or store page opens nothing; it is only written to the console.
using System;
using System.Threading.Tasks;

namespace Plugin.StoreReview
{
    public class CrossStoreReview
    {
        public static CrossStoreReview Current { get; } = new CrossStoreReview();

        public void OpenStoreReviewPage(string appId)
        {
            Console.WriteLine($"StoreReview: store page of {appId}");
        }

        public Task RequestReview(bool testMode)
        {
            Console.WriteLine("StoreReview: review requested");
            return Task.CompletedTask;
        }
    }
}
