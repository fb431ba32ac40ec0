using System.Xml.Serialization;

namespace WelneVel.App.MobileTerminal.Data
{
    /// <summary>
    /// These numbers are the command codes exchanged with phone clients, so existing values must
    /// not change. Decimal and hex literals are mixed; compare by value.
    /// </summary>
    public enum TerminalControlCommandType
    {
        /// <summary>
        /// 0 is also default(TerminalControlCommandType), so an unset field reads as None.
        /// </summary>
        None = 0,

        /// <summary>
        /// 400 and 401 in decimal are 0x190 and 0x191, below the 0x230 video block.
        /// </summary>
        UploadImage = 400,
        UploadImageData = 401,

        /// <summary>
        /// 0x230 is 560 and 0x231 is 561.
        /// </summary>
        SendVideo = 0x230,
        SendPicture = 0x231,
        /// <summary>
        /// 0x262 is 610, leaving 0x232 to 0x261 unused after SendPicture.
        /// </summary>
        StartVideo = 0x262,
        PauseVideo = 0x263,
        ResumeVideo = 0x264,
        StopVideo = 0x265,
        MaximizeVideo = 0x266,//手机最大化视频
        MinimizeVideo = 0x267,//手机还原视频
        SelectVideo = 0x268,
        #region 直播相关
        /// <summary>
        /// 开始直播
        /// </summary>
        StartLiveStream = 0x2BC,
        /// <summary>
        /// 结束直播
        /// </summary>
        EndLiveStream = 0x2BD,
        /// <summary>
        /// 直播设置
        /// </summary>
        LiveSetting = 0x2BE,

        /// <summary>
        /// 0x2C0 is 704, the same number as NotifyClientOperType.LiveStreamPause; 0x2BF (703) is
        /// skipped here and used there as LiveStreamStarted.
        /// </summary>
        LiveStreamPause = 0x2C0,

        LiveStreamResume = 0x2C1,

        LiveStreamFullscreen = 0x2C2,

        LiveStreamNonFullscreen = 0x2C3,

        LiveStreamScreenShot = 0x2C4,
        #endregion
        /// <summary>
        /// 获取手机设备信息
        /// </summary>
        PhoneInfo = 799,//0x31F
        /// <summary>
        /// 发送标准文件
        /// </summary>
        SendStandFile = 0x384,

        /// <summary>
        /// 发送Url标准文件
        /// </summary>
        SendStandFileUrl = 0x385,

        /// <summary>
        /// 发送标准文件列表
        /// </summary>
        SendStandFileList = 0x386,//手机选择多个教件

        /// <summary>
        /// 911 is 0x38F, just above the standard-file block 0x384 to 0x386 (900 to 902).
        /// </summary>
        CloseUploadSocket = 911,//0x38f
        #region 分享屏幕
        /// <summary>
        /// 开始分享屏幕
        /// </summary>
        StartShareScreen = 0x640,

        /// <summary>
        /// 停止分享屏幕
        /// </summary>
        StopShareScreen = 0x641,

        /// <summary>
        /// 切换画质状态
        /// </summary>
        ShareScreenToggleQuality = 0x642,
        #endregion
        #region 遥控器相关

        /// <summary>
        /// 0x6A4 is 1700, a hundred above the 0x640 (1600) screen-sharing block.
        /// </summary>
        StartRemoteController = 0x6A4,
        StopRemoteController = 0x6A5,
        #endregion
    }

    /// <summary>
    /// Codes sent to clients; numbering is separate from TerminalControlCommandType, and values
    /// must stay stable for existing clients.
    /// </summary>
    public enum NotifyClientOperType
    {
        /// <summary>
        /// default(NotifyClientOperType) is 0, which names no member, so None must be assigned
        /// explicitly.
        /// </summary>
        None = -9999,

        #region 远程控制被断开
        /// <summary>
        /// 远程控制被断开
        /// </summary>
        NotifyRemoteControlFail = 1,//证明远程都已经被断开了
        #endregion

        #region 通知远程初始化信息，如单组投票、笔迹颜色、当前授课内容、课件等
        /// <summary>
        /// 通知初始化信息
        /// </summary>
        NotifyInitialInfo = 2,
        #endregion

        #region 开始本地控制
        /// <summary>
        /// 开始本地控制
        /// </summary>
        StartLocalControl = 3,
        #endregion

        #region 推送自由活动
        /// <summary>
        /// 推送自由分组
        /// </summary>
        PushMutexedClassActivity = 4,
        #endregion

        #region 发送教学信息
        /// <summary>
        /// 发送教学信息
        /// </summary>
        PushDetailedClassInfo = 5,
        #endregion

        #region 保持长连接
        /// <summary>
        /// 保持活动状态
        /// </summary>
        NotifyAlive = 6,
        #endregion

        #region 通知画板进行添加
        /// <summary>
        /// 通知加入画板
        /// </summary>
        NotifyBoardAdditionlContent = 7,
        #endregion

        #region 通知导入画板(或众人画板或互动画板)
        /// <summary>
        /// 通知导入画板
        /// </summary>
        NotifyBoardImporting = 8,
        #endregion

        #region 更新画板区域(导入画板后通知端更新画板区域
        /// <summary>
        /// 更新画板区域信息
        /// </summary>
        UpdateBoard = 10,
        #endregion

        /// <summary>
        /// 9 is unused; this follows UpdateBoard at 10.
        /// </summary>
        NotifyAddBoardFinished = 11,//学生

        #region 推送学生做题状态
        /// <summary>
        /// 推送学生做题状态
        /// </summary>
        PushStudentWritingStatus = 20,
        #endregion

        #region 订阅学生做题状态
        /// <summary>
        /// 订阅学生做题状态
        /// </summary>
        PushStudentWritingSubscribe = 21,
        #endregion

        NotifyUniqueVote = 30,//单组投票

        #region 锁定学生端
        /// <summary>
        /// 屏锁学生端
        /// </summary>
        LockStudentScreen = 40,
        #endregion

        #region 解锁学生端
        /// <summary>
        /// 解屏学生端
        /// </summary>
        UnlockStudentScreen = 41,
        #endregion

        #region 请求屏幕采集
        /// <summary>
        /// 请求屏幕采集
        /// </summary>
        ScreenCastNotify = 42,
        #endregion

        #region 请求录制课堂
        /// <summary>
        /// 请求录制课堂声音
        /// </summary>
        RecordLessonNotify = 43,        
        #endregion

        #region PPT通知
        /// <summary>
        ///PPT通知信息
        /// </summary>
        NotifyPPTInfo = 50,
        #endregion
        #region PPT通知信息New
        /// <summary>
        /// PPT通知信息
        /// </summary>
        NotifyPPTInfoNew = 51,        
        #endregion
        /// <summary>
        /// PPT获取列表
        /// </summary>
        NotifyGetPPTList = 0x34,
        #region 停止推送
        /// <summary>
        /// 停止推送
        /// </summary>
        NotifyStopTiming = 60,
        #endregion

        #region 推送小组奖励记录
        /// <summary>
        /// 推送小组奖励记录
        /// </summary>
        PushGroupAwardsInfo = 100,
        #endregion

        #region 推送荣誉品牌
        /// <summary>
        /// 推送荣誉品牌
        /// </summary>
        PushHonorBrand = 101,
        #endregion

        #region 学生答题通知
        /// <summary>
        /// 随机点名结果
        /// </summary>
        NotifyPickedPerson = 120,

        /// <summary>
        /// 通知学生结果
        /// </summary>
        NotifyStudentAnswer = 130,
        /// <summary>
        /// 终端通知停止活动
        /// </summary>
        StopActivity = 162,
        #endregion
        //课堂互动
        #region 开启证书发放抢答活动
        /// <summary>
        /// 课堂互动
        /// 开启证书发放抢答活动
        /// </summary>
        OpenInterVote = 163,

        /// <summary>
        /// 能否抢答
        /// </summary>
        CanStudentShow = 164,

        /// <summary>
        /// 小组抢答结果
        /// </summary>
        GroupSelectResult = 165,
        #endregion

        #region 黑板批注结果
        /// <summary>
        /// 批注界面
        /// </summary>
        BoardMarkInfo = 170,

        /// <summary>
        /// 通知批注结果
        /// </summary>
        NotifyMarkInfo = 171,

        /// <summary>
        /// 通知批注错误
        /// </summary>
        NotifyMarkErrorInfo = 172,
        #endregion

        #region PPT批注结果
        /// <summary>
        /// 批注界面
        /// </summary>
        BoardMarkInfoForPPT = 180,

        /// <summary>
        /// 通知PPT批注结果
        /// </summary>
        NotifyMarkInfoForPPT = 181,
        #endregion
        #region  分享屏幕
        /// <summary>
        /// 通知端监听端口
        /// </summary>
        NotifyShareScreenListenPort = 200,

        /// <summary>
        /// 通知停止分享屏幕
        /// </summary>
        NotifyStopShareScreen = 201,

        /// <summary>
        /// 通知切换画质状态
        /// </summary>
        NotifyShareScreenForToggleQuality = 202,

        /// <summary>
        /// 通知发送电脑名
        /// </summary>
        NotifyHostName = 210,

        /// <summary>
        /// 通知投屏开始（AirPlay）
        /// </summary>
        NotifyAirPlayStarted = 211,

        /// <summary>
        /// 通知投屏参数（AirPlay）
        /// </summary>
        NotifyAirPlayParam = 212,
        #endregion

        #region 通知终端遥控器信息
        /// <summary>
        /// 当前课程授课模式、pen、幻灯片信息、名师风采信息
        /// </summary>
        NotifyInfoForRemoteController = 300,
        #endregion



        #region 直播相关
        /// <summary>
        /// 开始直播
        /// </summary>
        LiveStreamStarted = 703,

        /// <summary>
        /// 704 to 708 equal 0x2C0 to 0x2C4, the values of the same-named TerminalControlCommandType
        /// members.
        /// </summary>
        LiveStreamPause = 704,

        LiveStreamResume = 705,

        LiveStreamFullscreen = 706,

        LiveStreamNonFullscreen = 707,

        LiveStreamScreenShot = 708,
        #endregion

        #region 退出终端
        /// <summary>
        /// 退出遥控器
        /// </summary>
        ExitRemoteControl = 901,
        /// <summary>
        /// 踢出遥控器
        /// </summary>
        KickOutRemoteControl = 902,
        #endregion
    }
}
