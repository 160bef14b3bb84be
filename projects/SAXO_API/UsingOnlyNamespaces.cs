// Namespaces the 053 files import but take nothing from (the SAXO streaming sample and two folders of the REST
// library that are not in this repository).
namespace streaming_api_v2.Messages { }
namespace streaming_api_v2.DataModel { }
namespace streaming_api_v2.DataModel.Pricing { }
namespace streaming_api_v2.Framework { }
namespace RestApi20.Realtime { }
namespace RestApi20.DataControllers { }
