/*
 * Manages pen licensing against a remote service and a local cache file. A single shared instance
 * builds the endpoint URLs and the cache path once. IsAuthority checks a pen serial online and
 * falls back to the cached licence only when the service cannot be reached. Bind registers a
 * licence code for a pen, and PostUseTime reports usage in the background. The licence from the
 * last check or bind is kept in PenKeyModel, which the static IsActived reads, and both
 * IsAuthority and Bind set IsDoAuth afterwards.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using IntelligentClass.CommonUtils.Authorization;
using WelneVel.App.Common;
using WelneVel.App.Modules.User;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Modules.Main
{
    public class Authority
    {
        /// <summary>
        /// Created together with the class; because the constructor is private, code outside the
        /// class uses this instance.
        /// </summary>
        public static Authority Instance = new Authority();
        private string _licenceFilePath;
        private string SNValidateUrl;
        private string BindUrl;
        private string UseTimeCalc;

        /// <summary>
        /// Becomes true once IsAuthority or Bind has finished, whatever the outcome; the shown code
        /// sets it to false only in the constructor.
        /// </summary>
        public bool IsDoAuth { get; set; }

        public KeyModel PenKeyModel { get; set; }
        /// <summary>
        /// True whenever a licence is held, which follows a successful remote check, a matching
        /// cached licence or a successful bind.
        /// </summary>
        public static bool IsActived => Instance.PenKeyModel != null;

        private Authority()
        {
            IsDoAuth = false;
            SNValidateUrl = $"{App.PREFIX_VIKE}/welnevel/api/digitalPenLicence/snValidate";
            BindUrl = $"{App.PREFIX_VIKE}/welnevel/api/digitalPenLicence/bind";
            UseTimeCalc = $"{App.PREFIX_VIKE}/welnevel/api/digitalPenUseCondition/useTimeCalc";

            // The licence cache lives at CommonApplicationData\WelneVel\licence.cer. If that
            // folder path comes back empty, _licenceFilePath stays null and only an error is
            // logged.
            string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!string.IsNullOrEmpty(commonAppData))
            {
                string welnevelfolder = Path.Combine(commonAppData, "WelneVel");
                welnevelfolder.CreateFolderIfNotExist();
                _licenceFilePath = Path.Combine(welnevelfolder, "licence.cer");
            }
            else
            {
                Log.Error("获取commondata路径失败");
            }
        }



        public bool IsAuthority(string digitalPenSN)
        {

            bool pass = false;
            if (string.IsNullOrEmpty(_licenceFilePath))
            {
                Log.Error("获取commondata路径失败");
            }

            //使用网络验证
            KeyModel fromRemote = GetFromRemote(digitalPenSN);
            // GetFromRemote returns null only when the call failed. When the service answered that
            // the pen is not activated, it returns a KeyModel with an empty DigitalPenSN. The two
            // cases therefore take different branches below.
            if (fromRemote != null)
            {
                if (!string.IsNullOrEmpty(fromRemote.DigitalPenSN))
                {
                    pass = true;
                    PenKeyModel = fromRemote;

                    //cache
                    try
                    {
                        // A failed cache write is logged but does not undo the pass, so the pen
                        // stays authorised for this session even without a cache.
                        using (Stream stream = new FileStream(_licenceFilePath, FileMode.Create, FileAccess.Write))
                        using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                        {
                            writer.Write(JsonConvert.SerializeObject(fromRemote));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
                else
                {
                    // The service was reached and reported no activation, so the cache is not
                    // consulted in this case.
                    PenKeyModel = null;
                }
            }
            else
            {
                PenKeyModel = null;

                //无网络则读缓存
                if (File.Exists(_licenceFilePath))
                {
                    using (Stream stream = new FileStream(_licenceFilePath, FileMode.Open, FileAccess.Read))
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        try
                        {
                            fromRemote = JsonConvert.DeserializeObject<KeyModel>(reader.ReadToEnd());
                            // The cached licence counts only for the same pen serial. With the
                            // service offline and a cache written for pen A, checking A passes and
                            // checking B returns false.
                            if (fromRemote != null && digitalPenSN.Equals(fromRemote.DigitalPenSN))
                            {
                                PenKeyModel = fromRemote;
                                pass = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            pass = false;
                            Log.Error("授权文件格式不正确。反序列化KeyModel出错：" + ex);
                        }
                    }
                }
            }

            // The pen's page state is reset after every check, whether it passed or not, and only
            // then is IsDoAuth set.
            TELNERIO.Device.Pen.PenManager.Instance.ResetPage();
            IsDoAuth = true;
            return pass;
        }

        //验证操作
        public KeyModel GetFromRemote(string digitalPenSN)
        {
            // Starts as an empty KeyModel. A reachable service that does not answer "000004"
            // therefore yields a model whose fields are all null, rather than null itself.
            KeyModel model = new KeyModel();
            try
            {
                Log.Info("digitalPenSN:" + digitalPenSN);
                JObject o = new JObject(
                    new JProperty("digitalPenSN", digitalPenSN));


                // The body is a JSON object with the single field digitalPenSN. The request is
                // built and signed by HttpFunctions.CreateSignRequest, and every task here is
                // waited on synchronously.
                HttpRequestMessage requestMessage = HttpFunctions
                    .CreateSignRequest(HttpMethod.Post, SNValidateUrl, new StringContent(o.ToString(), Encoding.UTF8)).Result;
                HttpResponseMessage responseMessage = App.HttpClient.SendAsync(requestMessage).Result;
                // A non-success status throws here and ends in the catch, which returns null like
                // any other failure.
                responseMessage.EnsureSuccessStatusCode();
                JObject jo = JObject.Parse(responseMessage.ReadAsStringAsync().Result);
                //根据result确定校验结果
                if ("000004".Equals(jo.GetValue("result").ToString()))
                {
                    model = new KeyModel();
                    string licenceCode = jo.GetValue("licenceCode").ToString();
                    // A fresh random value is drawn on each successful check, so the Identifycode
                    // cached for the same pen differs from one check to the next.
                    model.Random = EncryptUtils.GenRandom();
                    model.DigitalPenSN = digitalPenSN;
                    model.Identifycode = EncryptUtils.DES3EncryptEx(Convert.FromBase64String(model.Random), Encoding.UTF8.GetBytes(licenceCode));
                    Log.Info("已激活");
                }
                else
                {
                    Log.Info("未激活，GetFromRemote，返回Code:" + jo.GetValue("result").ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Error("接口调用失败：" + SNValidateUrl + ex);
                model = null;
            }
            return model;
        }

        public string Bind(string digitalPenSN, string licenceCode)
        {
            // Stays "-1" when anything in the try throws; AuthWindow reports that value as a
            // network problem.
            string rt = "-1";
            // The licence code is sent only in derived form: its MD5 hash, the random value, and
            // an Identifycode produced from both by DES3EncryptEx.
            string random = EncryptUtils.GenRandom();
            string hash = EncryptUtils.MD5Encrypt(licenceCode);
            string identifycode = EncryptUtils.DES3EncryptEx(Convert.FromBase64String(random), Encoding.UTF8.GetBytes(licenceCode));
            JObject o = new JObject(new JProperty("identifyCode", identifycode),
                new JProperty("hash", hash),
                new JProperty("rand", random),
                new JProperty("digitalPenSN", digitalPenSN));
            try
            {
                HttpRequestMessage requestMessage = HttpFunctions
                    .CreateSignRequest(HttpMethod.Post, BindUrl, new StringContent(o.ToString(), Encoding.UTF8)).Result;
                HttpResponseMessage responseMessage = App.HttpClient.SendAsync(requestMessage).Result;
                responseMessage.EnsureSuccessStatusCode();
                JObject jo = JObject.Parse(responseMessage.ReadAsStringAsync().Result);
                // rt takes whatever result the server sent, so codes other than success reach the
                // caller unchanged.
                rt = jo.GetValue("result").ToString();
                if ("000000".Equals(jo.GetValue("result").ToString()))
                {
                    KeyModel model = new KeyModel();
                    model.Identifycode = identifycode;
                    model.Random = random;
                    model.DigitalPenSN = digitalPenSN;
                    // PenKeyModel is set before the cache write. If the write throws, the catch
                    // logs it, but rt is already "000000" and the pen already counts as activated.
                    PenKeyModel = model;
                    using (Stream stream = new FileStream(_licenceFilePath, FileMode.Create, FileAccess.Write))
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        writer.Write(JsonConvert.SerializeObject(model));
                    }
                }
                else
                {
                    Log.Info("GetFromRemote，返回Code:" + jo.GetValue("result").ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Error("接口调用失败：" + BindUrl + ex);
            }
            IsDoAuth = true;
            return rt;
        }

        public void PostUseTime(string penCode, long useTime)
        {
            // The report runs on a thread-pool thread, so the method returns at once and the
            // caller never learns whether the report succeeded.
            ThreadPool.QueueUserWorkItem(state =>
            {
                // Without both a CPU serial and a motherboard serial nothing is sent; empty BIOS
                // or disk serials are sent as they are.
                if (string.IsNullOrEmpty(Ctools.CpuSn) || string.IsNullOrEmpty(Ctools.MonthBoardSn))
                {
                    return;
                }
                JObject o = new JObject(
                    new JProperty("digitalPenSN", penCode),
                    new JProperty("currentUseTime", useTime),
                    new JProperty("cpuSn", Ctools.CpuSn),
                    new JProperty("monthBoardSn", Ctools.MonthBoardSn),
                    new JProperty("biosSn", Ctools.BiosSn),
                    new JProperty("diskSn", Ctools.DiskSn));

                try
                {
                    HttpRequestMessage requestMessage = HttpFunctions
                        .CreateSignRequest(HttpMethod.Post, UseTimeCalc, new StringContent(o.ToString(), Encoding.UTF8)).Result;
                    HttpResponseMessage responseMessage = App.HttpClient.SendAsync(requestMessage).Result;
                    responseMessage.EnsureSuccessStatusCode();
                }
                catch (Exception ex)
                {
                    Log.Error("接口调用失败：" + UseTimeCalc + ex);
                }

                return;
            });
        }


    }

    class BindToTY : SerializationBinder
    {
        /// <summary>
        /// Maps every requested assembly and type name to KeyModel, whatever names are passed in.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            return typeof(KeyModel);
        }
    }
}
