// The shared helpers (CrawlHelper, HouseHelper, LogManager, StringResource, HouseGlobal, JSON ...)
// live in namespace HouseCommon, as their callers name them (HouseCommon.CityManager, HouseCommon.HouseHelper),
// but many of the site and spider files that call them do not import HouseCommon.
global using HouseCommon;
