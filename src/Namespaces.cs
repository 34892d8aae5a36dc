// Namespaces of the maker's other libraries that the school classes and UpgradeServerManager import but use nothing from: declared
// empty so their using directives resolve.
namespace CrawlerManager { }
namespace ZalvavanHouse.CrawlMannaer { }
namespace ZalvavanHouse.CrawlerManager { }
namespace GangjiCrawler { }
namespace HouseClientHelper.SafetyController { }
namespace HouseCommon.Json { }
