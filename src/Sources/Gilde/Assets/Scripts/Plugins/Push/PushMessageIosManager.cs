public class PushMessageIosManager : PushMessagePluginManager {}
