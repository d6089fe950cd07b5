// 替身（stand-in）：远程接口 API 服务的启动，见 InterfaceServerApp
NormeLor.InterfaceServer.InterfaceServerApp.Build(args).Run();
